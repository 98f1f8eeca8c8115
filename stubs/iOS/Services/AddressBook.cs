// Stand-in for AddressBook and AddressBookUI (Xamarin.iOS): a person's record and the new-contact screen.
using System;
using System.Collections.Generic;
using Foundation;
using UIKit;

namespace AddressBook
{
    public struct ABMultiValueEntry<T>
    {
        public T Value { get; internal set; }
        public NSString Label { get; internal set; }
    }

    public partial class ABMultiValue<T>
    {
        internal readonly List<ABMultiValueEntry<T>> entries = new List<ABMultiValueEntry<T>>();

        public nint Count => entries.Count;
        public ABMultiValueEntry<T> this[nint index] => entries[(int)index];
        public T[] GetValues() => entries.ConvertAll(e => e.Value).ToArray();
    }

    public partial class ABMutableMultiValue<T> : ABMultiValue<T>
    {
        public bool Add(T value, NSString label)
        {
            entries.Add(new ABMultiValueEntry<T> { Value = value, Label = label });
            // Always reports success here; the native call can return false when the value cannot
            // be added.
            return true;
        }
    }

    public partial class ABMutableStringMultiValue : ABMutableMultiValue<string>
    {
    }

    public partial class ABPerson
    {
        ABMultiValue<string> phones = new ABMultiValue<string>(), emails = new ABMultiValue<string>();

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public void SetPhones(ABMultiValue<string> value) => phones = value;
        public ABMultiValue<string> GetPhones() => phones;
        public void SetEmails(ABMultiValue<string> value) => emails = value;
        public ABMultiValue<string> GetEmails() => emails;
    }
}

namespace AddressBookUI
{
    using AddressBook;

    public partial class ABNewPersonCompleteEventArgs : EventArgs
    {
        public ABNewPersonCompleteEventArgs(ABPerson person) { Person = person; }
        public ABPerson Person { get; set; }
        public bool Completed => Person != null;
    }

    public partial class ABNewPersonViewController : UIViewController
    {
        public ABPerson DisplayedPerson { get; set; }

        public event EventHandler<ABNewPersonCompleteEventArgs> NewPersonComplete;

        // Stand-in input: the person taps Done (saved) or Cancel; iOS hands back the person, or null.
        public void Finish(bool saved) =>
            NewPersonComplete?.Invoke(this, new ABNewPersonCompleteEventArgs(saved ? DisplayedPerson : null));
    }
}
