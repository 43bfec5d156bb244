/*
 * Holds one encyclopedia's record: its server identifier, category, author, name, path, publish
 * and insertion dates, and article count. Unlike EBook, its setters store values directly and
 * raise no change notification, so views bound to an instance are not told when a property
 * changes. No setter checks the value it is given.
 */
using KWEntities;
namespace KWEntities
{
    using System;

    /// <summary>
    /// Properties are plain wrappers over private fields, with no equality guard and no event.
    /// </summary>
    public class Encyclopedia
    {
        private int _serverEncyclopediaID;

        private int _categoryID;

        private string _categoryName;

        private int _authorID;

        private string _authorName;

        private string _name;

        private string _path;

        private System.DateTime _publishDate;

        /// <summary>
        /// Not nullable, unlike EBook.InsertedAt, so an instance never given a value reads as
        /// DateTime.MinValue instead of null.
        /// </summary>
        private System.DateTime _insertedAt;

        /// <summary>
        /// Stored as given. A negative count, or one that does not match any actual article list,
        /// is accepted without complaint.
        /// </summary>
        private int _totalArticles;

        public int ServerEncyclopediaID
        {
            get
            {
                return this._serverEncyclopediaID;
            }
            set
            {
                this._serverEncyclopediaID = value;
            }
        }

        public int CategoryID
        {
            get
            {
                return this._categoryID;
            }
            set
            {
                this._categoryID = value;
            }
        }

        public string CategoryName
        {
            get
            {
                return this._categoryName;
            }
            set
            {
                this._categoryName = value;
            }
        }

        public int AuthorID
        {
            get
            {
                return this._authorID;
            }
            set
            {
                this._authorID = value;
            }
        }

        public string AuthorName
        {
            get
            {
                return this._authorName;
            }
            set
            {
                this._authorName = value;
            }
        }

        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                this._name = value;
            }
        }

        public string Path
        {
            get
            {
                return this._path;
            }
            set
            {
                this._path = value;
            }
        }

        public System.DateTime PublishDate
        {
            get
            {
                return this._publishDate;
            }
            set
            {

                this._publishDate = value;
            }
        }

        public System.DateTime InsertedAt
        {
            get
            {
                return this._insertedAt;
            }
            set
            {
                this._insertedAt = value;
            }
        }

        public int TotalArticles
        {
            get
            {
                return this._totalArticles;
            }
            set
            {
                this._totalArticles = value;
            }
        }
    }
}
