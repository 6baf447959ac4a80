/*
 * Result of ListMessages: the messages and the server's query time.
 */
using System;
using System.Collections.Generic;

namespace GallaVia.RenviNix.Model
{
    public class ListMessageResultInfo
    {
        public DateTime LastSearch { get; set; }
        public IEnumerable<Message> Messages { get; set; }
    }
}
