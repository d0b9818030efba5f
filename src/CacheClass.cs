/*
 * Keeps four lookup lists in the ASP.NET application cache under fixed keys, and loads each one
 * from its factory on the first read after it is absent. The typed properties cast whatever
 * GetItem returns, so a value stored under a key must be the list type that key's property expects
 * or the getter throws InvalidCastException. Code that changes the underlying data clears the key
 * with DeleteItem, and the next read reloads it.
 */
using System;
using System.Collections.Generic;
using System.Web;
using ca.PriveRen.BraleRix.BusinessLogic;
using ca.PriveRen.BraleRix.Common;

namespace ca.PriveRen.BraleRix.Website
{
    public static class CacheClass
    {
        public const string CLIENT_LIST = "ClientList";
        public const string CATEGORY_LIST = "CategoryList";
        public const string SCOUT_LIST = "ScoutList";
        public const string SCOUT_BUNDLE_LIST = "ScoutBundleList";

        public static IEnumerable<CategoryListItem> CategoryList {
            get { return (IEnumerable<CategoryListItem>)GetItem(CATEGORY_LIST); }
            set { SetItem(CATEGORY_LIST, value); }
        }

        public static IEnumerable<ClientListItem> ClientList
        {
            get { return (IEnumerable<ClientListItem>)GetItem(CLIENT_LIST); }
            set { SetItem(CLIENT_LIST, value); }
        }

        public static IEnumerable<ScoutListItem> ScoutList
        {
            get { return (IEnumerable<ScoutListItem>)GetItem(SCOUT_LIST); }
            set { SetItem(SCOUT_LIST, value); }
        }

        public static IEnumerable<ScoutBundleListItem> ScoutBundles
        {
            get { return (IEnumerable<ScoutBundleListItem>)GetItem(SCOUT_BUNDLE_LIST); }
            set { SetItem(SCOUT_BUNDLE_LIST, value); }
        }

        /// <summary>
        /// On a miss the key selects the factory call, and keys outside the four constants have no
        /// loader. The loaded value is written back before it is returned, so later requests share
        /// the cached copy until it is removed.
        /// </summary>
        public static Object GetItem(String key) {
            HttpContext context = HttpContext.Current;
            Object item = context.Cache[key];
            if (item == null) {
                switch (key) {
                case CLIENT_LIST:
                    item = AccountFactory.GetClients(false);
                    break;
                case CATEGORY_LIST:
                    item = RecordFactory.GetCategoryList();
                    break;
                case SCOUT_LIST:
                    item = ScoutFactory.GetScouts(false);
                    break;
                case SCOUT_BUNDLE_LIST:
                    item = ScoutFactory.GetScoutBundles();
                    break;
                }
                context.Cache[key] = item;
            }
            return item;
        }

        /// <summary>
        /// Insert overwrites any value already stored under the same key.
        /// </summary>
        public static void SetItem(String key, Object obj) {
            HttpContext context = HttpContext.Current;
            context.Cache.Insert(key, obj);
        }

        public static void DeleteItem(String key) {
            HttpContext context = HttpContext.Current;
            context.Cache.Remove(key);
        }
    }
}
