/*
 * Declares a callback type that receives the Contact that changed.
 */
using System.Windows;
using System.Windows.Controls;
using GallaVia.RenviNix.Connection;
using GallaVia.RenviNix;
using GallaVia.RenviNix.Model;

namespace ZenleRa
{
    public delegate void ContactChanged(Contact contact);
}
