// Stand-in for the Symbol scanner SDK: the decoders of the scanner and their parameters.
using System;
using Symbol.Attributes;

namespace Symbol.Barcode
{
    public class DecoderParamsAPI : API
    {
        private bool _enabled = true;
        private bool _isSupported;
        private string _text;

        public DecoderParamsAPI(string text, bool isSupported)
        {
            _text = text;
            _isSupported = isSupported;
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public bool IsSupported
        {
            get { return _isSupported; }
        }

        public string Text
        {
            get { return _text; }
        }
    }

    public class DecoderAPI : DecoderParamsAPI
    {
        public DecoderAPI(string text, bool isSupported)
            : base(text, isSupported)
        {
        }
    }

    public class Code39Decoder : DecoderAPI
    {
        private bool _fullAscii;
        private int _minimumLength = 2;

        public Code39Decoder()
            : base("Code 39", true)
        {
        }

        public bool FullAscii
        {
            get { return _fullAscii; }
            set { _fullAscii = value; }
        }

        [PropertyName("Минимальная длина")]
        [PropertyRange(1, 55)]
        public int MinimumLength
        {
            get { return _minimumLength; }
            set { _minimumLength = value; }
        }
    }

    public class Decoders
    {
        private DecoderAPI _ean13 = new DecoderAPI("EAN-13", true);
        private DecoderParamsAPI _ean8 = new DecoderParamsAPI("EAN-8", true);
        private DecoderAPI _upca = new DecoderAPI("UPC-A", true);
        private Code39Decoder _code39 = new Code39Decoder();
        private DecoderAPI _code128 = new DecoderAPI("Code 128", true);
        private DecoderAPI _i2of5 = new DecoderAPI("Interleaved 2 of 5", false);

        public DecoderAPI EAN13 { get { return _ean13; } }
        public DecoderParamsAPI EAN8 { get { return _ean8; } }
        public DecoderAPI UPCA { get { return _upca; } }
        public Code39Decoder CODE39 { get { return _code39; } }
        public DecoderAPI CODE128 { get { return _code128; } }
        public DecoderAPI I2OF5 { get { return _i2of5; } }
    }

    public enum SupplementalModes
    {
        None,
        Always,
        Auto
    }

    public class UPCEANParams : API
    {
        private bool _bookland;
        private SupplementalModes _supplementalMode = SupplementalModes.None;
        private float _supplementalTimeout = 0.5f;

        public string Text
        {
            get { return "UPC/EAN"; }
        }

        public bool Bookland
        {
            get { return _bookland; }
            set { _bookland = value; }
        }

        public SupplementalModes SupplementalMode
        {
            get { return _supplementalMode; }
            set { _supplementalMode = value; }
        }

        [PropertyName("Ожидание дополнения, с")]
        [PropertyRange(0, 10)]
        public float SupplementalTimeout
        {
            get { return _supplementalTimeout; }
            set { _supplementalTimeout = value; }
        }
    }
}
