/*
 * One saved settings entry: a name, an enabled flag and a list of named values. SetField updates
 * the first field whose name matches exactly, case included, or appends a new one, so names stay
 * unique as long as only SetField adds fields.
 */
using System;
using System.Collections.Generic;
using Alnotor.DataCollection;

namespace Alnotor.Warehouse.Compact
{
    public class BarcodeEncoding
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        private bool _enabled;
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }
        private List<FieldValue> _fields = new List<FieldValue>();
        public List<FieldValue> Fields
        {
            get { return _fields; }
            set { _fields = value; }
        }

        /// <summary>
        /// Перечисление хранится по имени: в файле настроек его можно записать и прочитать.
        /// </summary>
        public void SetField(string name, object value)
        {
            if (value is Enum)
                value = value.ToString();
            foreach (FieldValue fv in _fields)
            {
                // The match is ordinal: "minimumlength" would add a second field beside
                // "MinimumLength".
                if (fv.FieldName == name)
                {
                    fv.Value = value;
                    return;
                }
            }
            FieldValue field = new FieldValue();
            field.FieldName = name;
            field.Value = value;
            _fields.Add(field);
        }
    }
}
