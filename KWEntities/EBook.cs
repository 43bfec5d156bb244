/*
 * Holds one e-book's record: its server identifier, category, author, name, path, publisher, dates
 * and version string. Each property setter compares the new value with the stored one and raises
 * PropertyChanged only when they differ, so a bound view is told about real changes and not
 * repeated assignments. Every notification goes through NotifyPropertyChanged, which passes the
 * property name as a literal string. Data moves in only through the setters; no member of this
 * class reads or changes another property's value.
 */
using KWEntities;
namespace KWEntities
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Each property follows the same pattern: a private backing field, a getter that returns it,
    /// and a setter that stores the value and notifies only on change.
    /// </summary>
    public class EBook : INotifyPropertyChanged
    {
        private int _ServerBookID;
        private int _CategoryID;
        private string _CategoryName;
        private int _AuthorID;
        private string _AuthorName;
        private string _Name;
        private string _Path;
        private string _Publisher;
        private DateTime _PublishDate;
        /// <summary>
        /// Nullable, so a book with no insertion time keeps null here rather than a placeholder
        /// date.
        /// </summary>
        private Nullable<DateTime> _InsertedAt;
        private string _BookVersion;

        public int ServerBookID
        {
            get
            {
                return this._ServerBookID;
            }
            set
            {
                // Assigning the value already held raises no event, so writing the same ID twice
                // notifies listeners only once.
                if (value != this._ServerBookID)
                {
                    this._ServerBookID = value;
                    this.NotifyPropertyChanged("ServerBookID");
                }
            }
        }

        public int CategoryID
        {
            get
            {
                return this._CategoryID;
            }
            set
            {
                if (value != this._CategoryID)
                {
                    this._CategoryID = value;
                    this.NotifyPropertyChanged("CategoryID");
                }
            }
        }

        public string CategoryName
        {
            get
            {
                return this._CategoryName;
            }
            set
            {
                // String != compares contents, so assigning a new string instance with the same
                // characters raises no event. Null and an empty string count as different.
                if (value != this._CategoryName)
                {
                    this._CategoryName = value;
                    this.NotifyPropertyChanged("CategoryName");
                }
            }
        }

        public int AuthorID
        {
            get
            {
                return this._AuthorID;
            }
            set
            {
                if (value != this._AuthorID)
                {
                    this._AuthorID = value;
                    this.NotifyPropertyChanged("AuthorID");
                }
            }
        }

        public string AuthorName
        {
            get
            {
                return this._AuthorName;
            }
            set
            {
                if (value != this._AuthorName)
                {
                    this._AuthorName = value;
                    this.NotifyPropertyChanged("AuthorName");
                }
            }
        }

        public string Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                if (value != this._Name)
                {
                    this._Name = value;
                    this.NotifyPropertyChanged("Name");
                }
            }
        }

        public string Path
        {
            get
            {
                return this._Path;
            }
            set
            {
                if (value != this._Path)
                {
                    this._Path = value;
                    this.NotifyPropertyChanged("Path");
                }
            }
        }

        public string Publisher
        {
            get
            {
                return this._Publisher;
            }
            set
            {
                if (value != this._Publisher)
                {
                    this._Publisher = value;
                    this.NotifyPropertyChanged("Publisher");
                }
            }
        }

        public DateTime PublishDate
        {
            get
            {
                return this._PublishDate;
            }
            set
            {
                // DateTime != compares ticks only, so two values at the same instant with
                // different Kind fields count as equal and raise no event.
                if (value != this._PublishDate)
                {
                    this._PublishDate = value;
                    this.NotifyPropertyChanged("PublishDate");
                }
            }
        }

        public Nullable<DateTime> InsertedAt
        {
            get
            {
                return this._InsertedAt;
            }
            set
            {
                // Lifted comparison: null versus null is equal and raises no event, while null
                // versus any date, or any date versus null, raises one.
                if (value != this._InsertedAt)
                {
                    this._InsertedAt = value;
                    this.NotifyPropertyChanged("InsertedAt");
                }
            }
        }

        public string BookVersion
        {
            get
            {
                return this._BookVersion;
            }
            set
            {
                if (value != this._BookVersion)
                {
                    this._BookVersion = value;
                    // The literal passed here must match the property's name exactly. A
                    // misspelling would still raise the event, but listeners keyed on the real
                    // name would not react.
                    this.NotifyPropertyChanged("BookVersion");
                }
            }
        }
        #region INotifyPropertyChanged Members

        /// <summary>
        /// Listeners subscribe here. The event stays null until the first handler is attached.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot leave a null to invoke.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
