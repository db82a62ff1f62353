/*
 * Holds one locale's string table, loaded from a main file plus any queued extension files on the
 * first lookup or on an explicit LoadTable call.
 */
namespace Intel.SELVILIN.Bootstrapper.UX
{
    using System.Collections.Generic;
    using System.Security;
    /// <summary>
    /// Collection of localized strings for a specified locale.
    /// </summary>
    public class WxlLocale
    {
        /// <summary>
        /// Extension files waiting to be loaded; each one leaves the queue as it is loaded, so it
        /// is read only once.
        /// </summary>
        Queue<string> Extensions;
        public WxlLocale(string localeId, string wxlFile)
        {
            LocaleId = localeId;

            FilePath = wxlFile;

            IsLoaded = false;

            StringTable = new WxlStringTable(localeId, "");
            Extensions = new Queue<string>();
        }

        public string LocaleId { get; private set; }

        public string FilePath { get; private set; }

        public bool IsLoaded { get; private set; }

        public WxlStringTable StringTable { get; private set; }

        public void InitErrorMessageMap()
        {
        }
        /// <summary>
        /// The main file loads first, then the extensions in the order Extend queued them.
        /// </summary>
        public void LoadTable()
        {
            StringTable.LoadXmlFile(FilePath);
            while (Extensions.Count > 0)
            {
                string extendedTable = Extensions.Dequeue();
                StringTable.LoadXmlFile(extendedTable);
            }
            IsLoaded = true;
        }

        public string GetString(string sId)
        {
            if (!IsLoaded)
            {
                LoadTable();
            }

            return StringTable.GetString(sId);
        }

        /// <summary>
        /// An extension queued after the table has loaded is read only by another explicit
        /// LoadTable call, since GetString loads just once.
        /// </summary>
        public void Extend(string wxlFileExtended)
        {
            Extensions.Enqueue(wxlFileExtended);
        }

    }
}
