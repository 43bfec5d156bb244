/*
 * Carries one list of Encyclopedia records and one of EBook records together as a single result
 * object. Neither list has an initializer, so each stays null until a caller assigns it.
 */
using System.Collections.Generic;


namespace KWEntities
{
    public class ReturnBase
    {
        private System.Collections.Generic.List<KWEntities.Encyclopedia> _lstEncyclopedia;

        public System.Collections.Generic.List<KWEntities.Encyclopedia> lstEncyclopedia
        {
            get
            {
                return this._lstEncyclopedia;
            }
            set
            {
                this._lstEncyclopedia = value;
            }
        }

        /// <summary>
        /// Independent of lstEncyclopedia: setting one leaves the other unchanged, and either may
        /// be null.
        /// </summary>
        private System.Collections.Generic.List<KWEntities.EBook> _lstEBook;
        public System.Collections.Generic.List<KWEntities.EBook> lstEBook
        {
            get
            {
                return this._lstEBook;
            }
            set
            {
                this._lstEBook = value;
            }
        }
    }
}
