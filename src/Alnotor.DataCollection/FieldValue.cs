/*
 * A name paired with an untyped value; BarcodeEncoding.SetField finds these by exact name and
 * fills or appends them.
 */
namespace Alnotor.DataCollection
{
    public class FieldValue
    {
        private string _fieldName;
        public string FieldName
        {
            get { return _fieldName; }
            set { _fieldName = value; }
        }
        private object _value;
        public object Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}
