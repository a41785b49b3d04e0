/*
 * Root object of the settings file: the list of BarcodeEncoding entries, written under the element
 * name BarcodeSettings.
 */
using System.Collections.Generic;

namespace Alnotor.Warehouse.Compact
{
    public class BarcodeSettings
    {
        private List<BarcodeEncoding> _encodings = new List<BarcodeEncoding>();
        public List<BarcodeEncoding> Encodings
        {
            get { return _encodings; }
            set { _encodings = value; }
        }
    }
}
