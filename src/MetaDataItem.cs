/*
 * Holds one metadata entry as a key and value string pair, both of which can be changed after
 * construction.
 */
namespace talnelor
{
    class MetaDataItem
    {
        private string sKey, sValue;

        public MetaDataItem(string _key, string _val)
        {
            this.sKey = _key;
            this.sValue = _val;
        }

        public string Key
        {
            get { return this.sKey; }
            set { this.sKey = value; }
        }

        public string Value
        {
            get { return this.sValue; }
            set { this.sValue = value; }
        }
    }
}
