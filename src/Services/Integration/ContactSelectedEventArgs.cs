/*
 * Event data that carries selected contact IDs and a ClearContext flag; the parameterless
 * constructor leaves Ids null and the flag defaults to false.
 */
using System;

namespace Act.Outlook.API.Services.Integration
{
    public class ContactSelectedEventArgs : EventArgs
    {
        public string[] Ids { get; set; }
        public bool ClearContext { get; set; }

        public ContactSelectedEventArgs()
        {
        }

        public ContactSelectedEventArgs(string[] ids)
        {
            Ids = ids;
        }
    }
}
