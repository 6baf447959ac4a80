/*
 * An InvalidOperationException subtype with no added state, with an optional message passed to the
 * base.
 */
using System;

namespace GallaVia.RenviNix.Exceptions
{
    public class PostMessageException : InvalidOperationException
    {
        public PostMessageException()
        {
        }

        public PostMessageException(String message)
            : base(message)
        {
        }
    }
}
