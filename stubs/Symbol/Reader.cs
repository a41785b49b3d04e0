// Stand-in for the Symbol scanner SDK: the reader. There is no scanner; each line "NAME DATA"
// on standard input is one scan of DATA by the decoder that the Decoders property NAME holds.
using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace Symbol.Barcode
{
    public enum ReaderDataTypes
    {
        Text
    }

    public enum ReaderDataLengths
    {
        MaximumLabel
    }

    public class ReaderData : IDisposable
    {
        private Results _result;
        private bool _isText;
        private string _text;
        private string _type;

        public ReaderData(ReaderDataTypes type, ReaderDataLengths length)
        {
        }

        public Results Result { get { return _result; } }
        public bool IsText { get { return _isText; } }
        public string Text { get { return _text; } }
        public string Type { get { return _type; } }

        internal void Fill(string text, string type)
        {
            _result = Results.SUCCESS;
            _isText = true;
            _text = text;
            _type = type;
        }

        public void Dispose()
        {
        }
    }

    public class ReaderActions
    {
        internal readonly object sync = new object();
        internal bool enabled;
        internal bool disposed;
        internal ReaderData pending;

        public void Enable()
        {
            lock (sync)
            {
                enabled = true;
                Monitor.PulseAll(sync);
            }
        }

        public void Disable()
        {
            lock (sync)
            {
                enabled = false;
                pending = null;
            }
        }

        public void Read(ReaderData data)
        {
            lock (sync)
            {
                pending = data;
                Monitor.PulseAll(sync);
            }
        }

        public void Flush()
        {
            lock (sync)
                pending = null;
        }

        // No hardware to send the parameters to: the decoders' values are live.
        public void SetParameters()
        {
        }
    }

    public class Reader : IDisposable
    {
        private Decoders _decoders = new Decoders();
        private UPCEANParams _upcean = new UPCEANParams();
        private ReaderActions _actions = new ReaderActions();
        private SynchronizationContext context = SynchronizationContext.Current;
        private ReaderData last;

        public event EventHandler ReadNotify;

        public Reader()
        {
            Thread thread = new Thread(ReadInput);
            thread.IsBackground = true;
            thread.Start(Console.In);
        }

        public Decoders Decoders { get { return _decoders; } }
        public UPCEANParams UPCEAN { get { return _upcean; } }
        public ReaderActions Actions { get { return _actions; } }

        public ReaderData GetNextReaderData()
        {
            return last;
        }

        private void ReadInput(object input)
        {
            string line;
            while ((line = ((TextReader)input).ReadLine()) != null)
            {
                string[] parts = line.Trim().Split(new char[] { ' ' }, 2);
                if (parts.Length < 2)
                    continue;
                PropertyInfo pi = typeof(Decoders).GetProperty(parts[0], BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                lock (_actions.sync)
                {
                    while (!_actions.disposed && (_actions.pending == null || !_actions.enabled))
                        Monitor.Wait(_actions.sync);
                    if (_actions.disposed)
                        return;
                    DecoderParamsAPI decoder = pi == null ? null : pi.GetValue(_decoders, null) as DecoderParamsAPI;
                    if (decoder == null || !decoder.Enabled)
                        continue;
                    last = _actions.pending;
                    _actions.pending = null;
                    last.Fill(parts[1].Trim(), pi.Name);
                }
                if (context == null)
                    Notify(null);
                else
                    context.Post(Notify, null);
            }
        }

        private void Notify(object state)
        {
            if (!_actions.disposed && ReadNotify != null)
                ReadNotify(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            lock (_actions.sync)
            {
                _actions.disposed = true;
                Monitor.PulseAll(_actions.sync);
            }
        }
    }
}
