/*
 * Event data naming the type of item that changed and how it changed.
 */
using System;
using Act.WebAPI.Contracts;

namespace Act.Outlook.API.Services
{
    public class ItemChangeEventArgs:EventArgs
    {
        public string ItemType { get; set; }
        public ChangeType ChangeType { get; set;}
    }
    
}
