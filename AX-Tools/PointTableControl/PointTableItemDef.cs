/*
 * Groups settings for a point table item: an int start value for each of five entries, plus an
 * int-keyed string dictionary for three of them. Every property is a plain get/set with no checks.
 * The dictionaries stay null until a caller assigns them. Nothing here requires a start value to
 * be a key of its dictionary.
 */
using System;
using System.Collections.Generic;

namespace PointTableControl
{
    /// <summary>
    /// Internal, so only code in the same assembly can create or read these definitions.
    /// </summary>
    internal class PointTableItemDef
    {
        #region members
        /// <summary>
        /// Defaults to 0. The setter does not check it against the keys of _cmbCommandDictionary.
        /// </summary>
        private int _cmbCommandInit = 0;
        /// <summary>
        /// Null until set, so reading entries through CmbCommandDictionary first requires an
        /// assignment.
        /// </summary>
        private Dictionary<int, String> _cmbCommandDictionary = null;

        private int _cmbUnit1Init = 0;
        private Dictionary<int, String> _cmbUnit1Dictionary = null;

        private int _cmbUnit2Init = 0;
        private Dictionary<int, String> _cmbUnit2Dictionary = null;

        /// <summary>
        /// Value1 and Value2 have only a start int and no dictionary, unlike Command, Unit1 and
        /// Unit2.
        /// </summary>
        private int _cmbValue1Init = 0;
        private int _cmbValue2Init = 0;
        #endregion members

        #region property
        public int CommandInit
        {
            set
            {
                _cmbCommandInit = value;
            }
            get
            {
                return _cmbCommandInit;
            }
        }

        public Dictionary<int, String> CmbCommandDictionary
        {
            set
            {
                // Keeps the caller's dictionary reference rather than a copy, so later changes to
                // that dictionary show up here.
                _cmbCommandDictionary = value;
            }
            get
            {
                return _cmbCommandDictionary;
            }
        }
        public int Unit1Init
        {
            set
            {
                _cmbUnit1Init = value;
            }
            get
            {
                return _cmbUnit1Init;
            }
        }

        public Dictionary<int, String> CmbUnit1Dictionary
        {
            set
            {
                _cmbUnit1Dictionary = value;
            }
            get
            {
                return _cmbUnit1Dictionary;
            }
        }
        public int Unit2Init
        {
            set
            {
                _cmbUnit2Init = value;
            }
            get
            {
                return _cmbUnit2Init;
            }
        }

        public Dictionary<int, String> CmbUnit2Dictionary
        {
            set
            {
                _cmbUnit2Dictionary = value;
            }
            get
            {
                return _cmbUnit2Dictionary;
            }
        }
        public int Value1Init
        {
            set
            {
                _cmbValue1Init = value;
            }
            get
            {
                return _cmbValue1Init;
            }
        }

        public int Value2Init
        {
            set
            {
                _cmbValue2Init = value;
            }
            get
            {
                return _cmbValue2Init;
            }
        }

        #endregion property

    }
}
