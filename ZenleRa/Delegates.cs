/*
 * Declares the callback signatures for unread message totals, a reader's person id, changes to the
 * message and contact collections, the selected recent message, edit mode and turning private mode
 * on or off.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GallaVia.RenviNix.Connection;
using GallaVia.RenviNix;
using GallaVia.RenviNix.Model;

namespace ZenleRa
{
    public delegate void RecentsMessagesNotRead(int totalNotRead);
    public delegate void UserReadMessagesFromHandler(UInt64 readPersonId);
    public delegate void MessageCollectionChange();
    public delegate void RecentMessegeSelectionChanged(RecentMessage recent);
    public delegate void MessagesInEditMode(bool isEditing);
    public delegate void ContactCollectionChange();
    public delegate void PrivateModeEnable(bool isEnabled);
}
