/*
 * Builds the list of selectable fields for a function wizard by choosing one of two fixed
 * key-to-description tables based on the function type passed to the constructor. Each table entry
 * becomes an Item whose Key is the field identifier and whose Description comes from a localized
 * resource string. Items is a deferred Select over the chosen dictionary, so each enumeration
 * creates new Item objects.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

#endregion Using Directives

namespace Broadcast.AddIn.Controls
{
    /// <summary>
    /// Field item data
    /// </summary>
    public class FieldItemData
    {
        #region Attributes

        /// <summary>
        /// Fields offered for the BCLINK function. Keys are field identifiers, and values are the
        /// display texts from resources.
        /// </summary>
        private Dictionary<string, string> fieldEventsValues = new Dictionary<string, string>()
        {
            { "Name", Properties.Resources.FieldName },
            { "TimeColumn", Properties.Resources.FieldTimeColumn },
            { "MaterialType", Properties.Resources.RtdTopicMaterial },
            { "SpecName", Properties.Resources.RtdTopicSpecName },
            { "Revision", Properties.Resources.FieldRevision },
            { "ContentProvider", Properties.Resources.FieldContentProvider },
            { "Title", Properties.Resources.FieldTitle },
            { "Date", Properties.Resources.RtdTopicStartDate },
            { "FirstEventTime", Properties.Resources.RtdTopicFirstEventTime },
            { "LastEventTime", Properties.Resources.RtdTopicLastEventTime },
            { "EndDate", Properties.Resources.RtdTopicEndDate }
        };

        /// <summary>
        /// Fields offered for the BCSPL function. The SpecName key here is described with the
        /// material resource text, not the spec-name text used in the events table.
        /// </summary>
        private Dictionary<string, string> fieldPortfolioValues = new Dictionary<string, string>()
        {
            { "SpecName", Properties.Resources.RtdTopicMaterial },
            { "RankForReport", Properties.Resources.FieldRankForReport }
        };

        #endregion Attributes

        #region Properties

        /// <summary>
        /// Recupera os possíveis campos para cada tipo de função
        /// </summary>
        public IEnumerable<Item> Items { get; set; }

        #endregion Properties

        #region Contructor

        /// <summary>
        /// Contructor 
        /// </summary>
        /// <param name="strType">Function type</param>
        public FieldItemData(string strType)
        {
            // The type is matched exactly, case included. Any other value leaves Items null, so
            // callers must check it before enumerating. A null strType throws
            // NullReferenceException on Equals.
            if (strType.Equals(Entities.FunctionCommand.BCLINK))
                Items = fieldEventsValues.Select(e => new Item() { Key = e.Key, Description = e.Value });
            else if (strType.Equals(Entities.FunctionCommand.BCSPL))
                Items = fieldPortfolioValues.Select(e => new Item() { Key = e.Key, Description = e.Value });
        }

        #endregion Contructor

        #region Inner Classes

        /// <summary>
        /// Representa um item da lista
        /// </summary>
        public class Item
        {
            #region Properties

            /// <summary>
            /// Key item
            /// </summary>
            public string Key { get; set; }
            /// <summary>
            /// Description item
            /// </summary>
            public string Description { get; set; }

            #endregion Properties

            #region ToString
            /// <summary>
            /// String representation
            /// </summary>
            public override string ToString()
            {
                // The key and description are joined with a double pipe. For example, Key "Title"
                // with Description "Title" gives "Title||Title".
                return String.Format("{0}||{1}", Key, Description);
            }
            #endregion ToString

            // Hidden call (DEVELOPERS.md): a setter of an unknown property; declared doing nothing.
            internal static void Ⴅ<T, TValue>(T target, TValue value, int a, char b)
            {
            }
        }

        #endregion Inner Classes
    }
}
