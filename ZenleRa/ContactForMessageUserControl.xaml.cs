/*
 * A removable contact tag: it shows a person's name, exposes the person's id and name read-only,
 * and takes itself out of its containing panel when its close button is clicked.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


namespace ZenleRa
{
    /// <summary>
    /// Interaction logic for ContactForMessageUserControl.xaml
    /// </summary>
    public partial class ContactForMessageUserControl : UserControl
    {
        private UInt64 personId;
        private String personName;

        public UInt64 PersonId
        {
            get { return personId; }
        }
        public String PersonName
        {
            get { return personName; }
        }

        public ContactForMessageUserControl(UInt64 personId, String personName)
        {
            InitializeComponent();
            this.personId = personId;
            this.personName = personName;
            textBlockName.Text = personName;
        }

        /// <summary>
        /// Removal expects the direct parent to be a WrapPanel, since the as-cast gives null for
        /// any other parent.
        /// </summary>
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            WrapPanel panel = this.Parent as WrapPanel;

            panel.Children.Remove(this);
        }
    }
}
