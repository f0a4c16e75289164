/*
 * Plain value type holding a store's name, integer type and store string.
 */
namespace ADBulkContacts.Common.Helpers
{
    public struct ExchangeStore
    {
        public string Name;
        public int StoreType;
        public string Store;
    }
}
