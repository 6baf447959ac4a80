/*
 * An InvalidOperationException subtype with no added state. One constructor forwards a message to
 * the base.
 */
using System;

namespace GallaVia.RenviNix.Exceptions
{
    public class AuthenticationException : InvalidOperationException
    {
        public AuthenticationException()
        {
        }

        public AuthenticationException(String message)
            : base(message)
        {
        }
    }
}
