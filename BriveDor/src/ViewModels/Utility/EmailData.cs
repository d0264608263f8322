/*
 * Represents one email address entry for a multi-select text box. The string constructor stores
 * the address and sets isValid from IDComponent.Utility.Util.ValidateMailid. DisplayText shortens
 * long addresses, and CompareTo orders entries by address, ignoring case. EmailHelper.AddSorted is
 * an extension that inserts an item into an already ordered list, so a list built only through it
 * stays sorted by that comparison.
 */
using BriveDor.Views.UserControls.Custom_Controls.MultiSelectTextBox;
using System;
using System.Text.RegularExpressions;
using IDComponent.Utility;

namespace BriveDor.ViewModels.Utility
{
    public class EmailData : IMultiSelctTextBoxData, IComparable
    {
        public string m_name = "";
        public string m_displayName = "";


        private bool _isValid = true;

        //Properties
        public string EmailText
        {
            get { return m_name; }
            set
            {
                m_name = value;
            }
        }
        public string DisplayText
        {
            get
            {
                // An address longer than 50 characters shows its first 50 characters plus "...",
                // so a 60-character address displays as 53 characters.
                if (EmailText.Length > 50)
                    return EmailText.Substring(0, 50) + "...";
                else
                    return EmailText;
            }
        }

        //Constructors
        public EmailData()
        { }
        public EmailData(string name)
        {
            EmailText = name;
            this.isValid = IDComponent.Utility.Util.ValidateMailid(name);
        }

        //Functions
        private bool IsValidEmail(string name)
        {
            //If Empty then also return true. This check is used to know, whether need to add or not.
            if ((name == null) || (name.Length <= 0))
            {
                return true;
            }

            if (System.Text.RegularExpressions.Regex.IsMatch(name, @"^[a-zA-Z][\w\.-]*[a-zA-Z0-9]@[a-zA-Z0-9][\w\.-]*[a-zA-Z0-9]\.[a-zA-Z][a-zA-Z\.]*[a-zA-Z]$") != true)
            {
                return false;
            }

            return true;
        }


        public bool isValid
        {
            get { return _isValid; }
            set { _isValid = value; }
        }

        public int CompareTo(object obj)
        {
            EmailData _objTemp = (obj as EmailData);

            // Compares the stored addresses case-insensitively. obj is expected to be an
            // EmailData, because the as-cast yields null for any other type.
            return String.Compare(this.m_name, _objTemp.m_name, true);
        }
    }


    public static class EmailHelper
    {
        public static void AddSorted<T>(this System.Collections.Generic.IList<T> list, T item, System.Collections.Generic.IComparer<T> comparer = null)
        {
            if (comparer == null)
                comparer = System.Collections.Generic.Comparer<T>.Default;

            int i = 0;
            // The linear scan stops at the first element that is not less than item. The new item
            // therefore goes after smaller ones and before equal ones, and an empty list takes it
            // at index 0.
            while (i < list.Count && comparer.Compare(list[i], item) < 0)
                i++;

            list.Insert(i, item);
        }
    }
}
