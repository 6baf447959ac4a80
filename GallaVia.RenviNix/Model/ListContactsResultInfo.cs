/*
 * Holds a sequence of Contact objects together with a LastSearch DateTime value.
 */
using System;
using System.Collections.Generic;

namespace GallaVia.RenviNix.Model
{
    public class ListContactsResultInfo
    {
        public DateTime LastSearch { get; set; }
        public IEnumerable<Contact> Contacts { get; set; }
    }
}
