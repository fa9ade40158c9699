/*
 * Keeps, per symbol and field pair, the latest value, error text, result pointer and change time
 * in the shared BcLink.Cache, with static methods that read, create, update and remove those
 * entries. Each of the cache methods first checks BcLink.IsDisposed and, when it is set, does
 * nothing or returns an empty result. Get looks up an entry by a formatted id and adds a blank one
 * when none exists; UpdateValue and UpdateError build on it, while UpdateSuccess always builds a
 * fresh instance. Instance setters refresh Time only when a value really changes. Small gated
 * helpers and holder types for columns, grids and formulas sit alongside.
 */
using System;
using System.Collections.Generic;

using Broadcast.AddIn.Caching;
using Broadcast.AddIn.Common;
using Broadcast.AddIn.Entities;
using Broadcast.AddIn.Controls;
using Broadcast.AddIn.Converter;
using Broadcast.AddIn.Configuration;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using Broadcast.AddIn.Integration;

namespace Broadcast.AddIn.Contributor
{
    /// <summary>
    /// Контейнер для данных, получаемых в ходе работы блумберговского плагина и 
    /// использующихся в стороннем плагине.
    /// </summary>
    public class BcLinkData
    {
        #region Setting Object
        /// <summary>
        /// Each setting lives in its own one-field wrapper object, and the properties below read
        /// and write through these wrappers instead of plain fields.
        /// </summary>
        private class Symbols
        {
            public string Value;
        }
        private class Fields
        {
            public string Value;
        }
        private class Data
        {
            public string Value;
        }
        private class Dates
        {
            public TimeSpan Value;
        }
        /// <summary>
        /// The empty strings here are set again by the constructor, and timeHolder stays at
        /// TimeSpan.Zero only until the constructor stores the current time of day.
        /// </summary>
        private Symbols symbolHolder = new Symbols { Value = string.Empty };
        private Fields fieldHolder = new Fields { Value = string.Empty };
        private Data valueHolder = new Data { Value = string.Empty };
        private Data errorHolder = new Data { Value = string.Empty };
        private Dates timeHolder = new Dates();
        private Data resultCallbackHolder = new Data { Value = string.Empty };

        /// <summary>
        /// Ключ — символ и поле.
        /// </summary>
        public string Key
        {
            // Built from Symbol and Field through a format string; UpdateValue, UpdateError and
            // UpdateSuccess store entries under this key.
            get { return string.Format(BcLinkGridUtils.Ⴈ(536856319, 8, 12), Symbol, Field); }
        }

        /// <summary>
        /// Текущий символ.
        /// </summary>
        public string Symbol
        {
            get
            {
                return symbolHolder.Value;
            }
            set { symbolHolder.Value = value as string; }
        }

        /// <summary>
        /// Текущее поле.
        /// </summary>
        public string Field
        {
            get
            {
                return fieldHolder.Value;
            }
            set { fieldHolder.Value = value as string; }
        }

        /// <summary>
        /// Текущее значение.
        /// </summary>
        public string Value
        {
            get
            {
                return valueHolder.Value;
            }
            set
            {
                // Time moves only on a real change: assigning the same text, or null over null,
                // leaves Time untouched.
                if (valueHolder.Value != value)
                {
                    UpdateTime();
                    valueHolder.Value = value as string;
                }
            }
        }

        /// <summary>
        /// Текст ошибки для данного символа и поля.
        /// </summary>
        public string Error
        {
            get
            {
                return errorHolder.Value;
            }
            set
            {
                // Same rule as Value: clearing an error that is already empty does not refresh
                // Time.
                if (errorHolder.Value != value)
                {
                    UpdateTime();
                    errorHolder.Value = value as string;
                }
            }
        }

        /// <summary>
        /// Время последнего изменения данных.
        /// </summary>
        public TimeSpan Time
        {
            // Holds only the time of day, so a change at 23:59 followed by one at 00:01 gives a
            // smaller second value.
            get { return timeHolder.Value; }
            set { timeHolder.Value = value; }
        }

        /// <summary>
        /// Указатель на результат, который надо присвоить ячейке Excel.
        /// </summary>
        public string ResultCallback
        {
            get { return resultCallbackHolder.Value; }
            set
            {
                // Here the value is stored before UpdateTime; the order makes no difference
                // because UpdateTime touches only timeHolder.
                if (resultCallbackHolder.Value != value)
                {
                    resultCallbackHolder.Value = value as string;
                    UpdateTime();
                }
            }
        }
        #endregion

        #region Constructors
        public BcLinkData()
        {
            symbolHolder.Value = string.Empty;
            fieldHolder.Value = string.Empty;
            valueHolder.Value = string.Empty;
            errorHolder.Value = string.Empty;
            // Time starts at the moment of construction, so a fresh instance never reports
            // TimeSpan.Zero.
            DateTime now = DateTime.Now;
            timeHolder.Value = now.TimeOfDay;
            resultCallbackHolder.Value = string.Empty;
        }

        /// <summary>
        /// Runs once, before the first use of the type, so every static method below starts only
        /// after this call has returned.
        /// </summary>
        [SecuritySafeCritical]
        static BcLinkData()
        {
            DDEMacroConverter.Ⴗ();
        }
        #endregion

        #region Static methods
        /// <summary>
        /// Получение текста ошибки для данного значения символа и поля. 
        /// Если данных о символе и поле нет, возвращает пустую строку.
        /// </summary>
        public static string GetLastError(string symbol, string field)
        {
            // After disposal the cache is not read and the answer is an empty string, the same as
            // for an unknown pair.
            if (BcLink.IsDisposed)
                return string.Empty;
            string Id = string.Format(BcLinkGridUtils.Ⴈ(536856310, 1, 5), symbol, field);
            // The as cast gives null when nothing is stored under Id or the stored object has
            // another type; both cases return an empty string.
            BcLinkData data = BcLink.Cache[Id] as BcLinkData;
            if (!(data is BcLinkData))
                return string.Empty;
            return data.Error;
        }

        /// <summary>
        /// Получение данных о символе по заданным символу и полю.
        /// Если данных нет, создается новый экземпляр данного класса с этими символом и полем.
        /// </summary>
        public static BcLinkData Get(string symbol, string field)
        {
            // After disposal a blank instance is returned but not cached, so changes made to it go
            // nowhere.
            if (BcLink.IsDisposed)
                return new BcLinkData();

            string Id = string.Format(BcLinkGridUtils.Ⴈ(536856307, 4, 18), symbol, field);
            BcLinkData blData = BcLink.Cache[Id] as BcLinkData;
            if (!(blData is BcLinkData))
            {
                // The Value, Error and ResultCallback assignments that follow set empty over
                // empty, so they keep Time at the construction moment.
                blData = new BcLinkData
                {
                    Symbol = symbol,
                    Field = field
                };
                (blData as BcLinkData).Value = string.Empty;
                (blData as BcLinkData).Error = string.Empty;
                blData.ResultCallback = string.Empty;

                // Only a newly made entry is stored here; an existing one is returned as found.
                BcLink.Cache.AddOrUpdate(Id, blData as BcLinkData);
            }
            return blData as BcLinkData;
        }

        /// <summary>
        /// Обновление данных (текущее значение) для указанных символа и поля.
        /// </summary>
        public static void UpdateValue(string symbol, string field, string value)
        {
            if (BcLink.IsDisposed)
                return;

            // Get guarantees an entry, creating a blank one if needed, before the value is set.
            object blData = Get(symbol, field);
            (blData as BcLinkData).Value = value;
            BcLink.Cache.AddOrUpdate((blData as BcLinkData).Key, blData as BcLinkData);
        }

        /// <summary>
        /// Обновление данных о новой ошибке для указанных символа и поля.
        /// </summary>
        public static void UpdateError(string symbol, string field, string value, string error, string resultCallback)
        {
            if (BcLink.IsDisposed)
                return;

            // All three fields are overwritten, so passing null stores null rather than keeping
            // the old text.
            object data = Get(symbol, field);
            (data as BcLinkData).Value = value;
            (data as BcLinkData).Error = error;
            (data as BcLinkData).ResultCallback = resultCallback;

            BcLink.Cache.AddOrUpdate((data as BcLinkData).Key, data as BcLinkData);
        }

        /// <summary>
        /// Обновление данных для указанных символа и поля когда нет ошибки.
        /// </summary>
        public static void UpdateSuccess(string symbol, string field, string value)
        {
            if (BcLink.IsDisposed)
                return;

            // Unlike UpdateValue, a brand new instance is built and handed to AddOrUpdate, so Time
            // becomes the current moment even if the value is unchanged.
            object data = new BcLinkData { Symbol = symbol };
            (data as BcLinkData).Field = field;
            (data as BcLinkData).Value = value;
            (data as BcLinkData).Error = string.Empty;
            (data as BcLinkData).ResultCallback = string.Empty;

            BcLink.Cache.AddOrUpdate((data as BcLinkData).Key, data as BcLinkData);
        }

        /// <summary>
        /// Удаление данных о символе по заданным символу и полю.
        /// </summary>
        public static void Remove(string symbol, string field)
        {
            if (BcLink.IsDisposed)
                return;

            // Builds the id with its own format arguments and removes it directly, without going
            // through Get.
            BcLink.Cache.Remove(string.Format(BcLinkGridUtils.Ⴈ(536856307, 4, 5), symbol, field));
        }

        /// <summary>
        /// Removes the entries for one symbol and each usable field in the array; an empty array
        /// does nothing.
        /// </summary>
        public static void Clear(string symbol, object[] fields)
        {
            if (BcLink.IsDisposed)
                return;

            foreach (var field in fields)
            {
                // Null items and items whose text is empty are skipped; others go through
                // ToString, so a number 5 becomes the field "5".
                if (field == null)
                    continue;

                if (string.IsNullOrEmpty(field.ToString()))
                    continue;

                BcLinkData.Remove(symbol, field.ToString());
            }
        }

        /// <summary>
        /// Удаление ошибки для данного значения символа и поля.
        /// </summary>
        public static void RemoveError(string symbol, string field)
        {
            if (BcLink.IsDisposed)
                return;

            string name = string.Format(BcLinkGridUtils.Ⴈ(536856306, 5, 12), symbol, field);
            // The found entry is changed in place and, unlike UpdateError, not passed back to
            // AddOrUpdate; Time moves only if an error was set.
            BcLinkData data = BcLink.Cache[name] as BcLinkData;
            if (!(data is BcLinkData))
                return;

            (data as BcLinkData).Error = string.Empty;
        }
        #endregion

        #region Private methods
        private void UpdateTime()
        {
            // DateTime.Now is local time, so Time follows the machine's clock and time zone.
            DateTime now = DateTime.Now;
            timeHolder.Value = now.TimeOfDay;
        }
        #endregion

        #region Helpers
        [SecuritySafeCritical]
        internal static string GetFolderPath(Environment.SpecialFolder folder, short key, short check)
        {
            // Returns null unless key XOR check equals 19; for example key 7 and check 20 give
            // 7^20=19, so the folder path is returned.
            if ((key ^ check) - 19 != 0)
                return null;

            return Environment.GetFolderPath(folder);
        }

        [SecuritySafeCritical]
        internal static System.Drawing.Color SelectColor(short key, char selector)
        {
            // selector XOR key picks the colour: 122 gives Transparent, 123 gives White, anything
            // else the empty default Color; with key 0, selector 'z' (122) yields Transparent.
            switch ((selector ^ key) - 122)
            {
                case 0:
                    return System.Drawing.Color.Transparent;
                case 1:
                    return System.Drawing.Color.White;
                default:
                    return default(System.Drawing.Color);
            }
        }

        [SecuritySafeCritical]
        internal static int AddInterlocked(ref int location, int value, int key, int check)
        {
            // The atomic add runs only when check XOR key equals 84 and then returns the new
            // total, e.g. location 10 plus value 5 gives 15; otherwise location is untouched and
            // check itself is returned.
            if ((check ^ key) - 84 == 0)
                return Interlocked.Add(ref location, value);

            return check;
        }
        #endregion

        /// <summary>
        /// Plain reference holder for one text box column; the field stays null until assigned.
        /// </summary>
        internal sealed class ColumnHolder
        {
            internal DataGridViewTextBoxColumn Column;
        }

        /// <summary>
        /// Pairs a label with an HourGrid; both fields stay null until assigned.
        /// </summary>
        internal sealed class GridHolder
        {
            internal Label Label;

            internal HourGrid Grid;
        }

        /// <summary>
        /// LayoutKind.Auto lets the runtime order the two fields; copying the struct copies the
        /// references, not the formulas or the label.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct FormulaHolder
        {
            internal IEnumerable<FormulaBuilder> Formulas;
            internal Label Label;
        }
    }
}
