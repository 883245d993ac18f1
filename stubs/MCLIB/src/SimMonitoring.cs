// Stand-in for the native MCLIB library: the simulated drive's monitoring (recorder). Mapped objects are sampled
// in the drive model's loop at base rate / sampling rate for the duration (ms), then handed back with their times.
using System;
using System.Collections.Generic;
using System.Threading;

namespace MCLIB
{
    internal sealed class SimMonitoring : SimHandle
    {
        internal const Int32 ENTRIES = 4, BUFFER_SAMPLES = 16000;
        internal const Double BASE_RATE = 10000.0;  // Hz, the drive loop

        private sealed class Entry
        {
            internal Boolean Mapped, Enabled = true;
            internal UInt32 Index;
            internal Byte Sub;
            internal Int32 DataSize;
            internal UInt16 Samples;
            internal readonly List<Int32> Data = new List<Int32>();
        }

        internal enum St { IDLE = 0, Preparing = 1, WaitingTrigger = 2, FillingEntries = 3, CollectingData = 4, Complete = 5 }

        private readonly SimNode _node;
        private readonly Entry[] _entries = new Entry[ENTRIES];
        private readonly List<Double> _times = new List<Double>();
        internal Double Duration = 1000, TriggerDelay;
        internal UInt16 SamplingRate = 10;
        internal volatile St State;
        internal Boolean Filling;
        internal EventCallback SamplesCallback;
        private Double _next, _period;
        private Int32 _count, _target, _run;

        internal SimMonitoring(SimNode node)
        {
            _node = node;
            for (Int32 i = 0; i < ENTRIES; i++) _entries[i] = new Entry();
        }

        internal UInt16 MaxSamplesPerChannel
        {
            get
            {
                Int32 mapped = 0;
                foreach (Entry e in _entries) if (e.Mapped) mapped++;
                return (UInt16)(BUFFER_SAMPLES / Math.Max(1, mapped));
            }
        }

        internal void Init()
        {
            lock (_node)
            {
                Stop();
                foreach (Entry e in _entries) { e.Mapped = false; e.Enabled = true; e.Samples = 0; e.Data.Clear(); }
                _times.Clear();
            }
        }

        private Entry EntryAt(Byte u8Entry)
        {
            if (u8Entry < 1) throw new Exception("MCLIB_VALUE_LESS_THAN_MINIMUM");
            if (u8Entry > ENTRIES) throw new Exception("MCLIB_VALUE_HIGHER_THAN_MAXIMUM");
            return _entries[u8Entry - 1];
        }

        internal void Map(Byte u8Entry, UInt32 u32Index, Byte u8SubIndex, Int32 i32DataSize)
        {
            lock (_node)
            {
                SimObject o;
                if (!_node.Objects.TryGetValue(SimCatalog.Key(u32Index, u8SubIndex), out o) || o.Size == 0 || i32DataSize > 7) throw new Exception("MCE_MCINVALIDPARAM");
                Entry e = EntryAt(u8Entry);
                e.Mapped = true;
                e.Index = u32Index;
                e.Sub = u8SubIndex;
                e.DataSize = i32DataSize;
            }
        }

        internal void Unmap(Byte u8Entry) { lock (_node) { Entry e = EntryAt(u8Entry); e.Mapped = false; e.Data.Clear(); } }
        internal void SetSamples(Byte u8Entry, UInt16 u16Samples) { lock (_node) { EntryAt(u8Entry).Samples = u16Samples; } }
        internal void SetEnable(Byte u8Entry, Boolean isEnabled) { lock (_node) { EntryAt(u8Entry).Enabled = isEnabled; } }

        /// <summary>Arms the recorder: the state is Preparing on return; a worker takes it through the trigger and filling.</summary>
        internal void RunAsync()
        {
            Int32 run;
            lock (_node)
            {
                if (State != St.IDLE && State != St.Complete) throw new Exception("MONITORING_ERROR_RUNNING");
                Boolean any = false;
                foreach (Entry e in _entries) { any |= e.Mapped && e.Enabled; e.Data.Clear(); }
                if (!any) throw new Exception("MONITORING_NO_ENTRIES");
                if (SamplingRate == 0 || Duration <= 0) throw new Exception("MONITORING_CANNOT_RUN");
                _times.Clear();
                State = St.Preparing;
                run = ++_run;
            }
            Thread worker = new Thread(() => Record(run));
            worker.IsBackground = true;
            worker.Start();
        }

        private void Record(Int32 run)
        {
            Thread.Sleep(1);
            lock (_node) { if (run != _run) return; State = St.WaitingTrigger; }
            if (TriggerDelay > 0) Thread.Sleep((Int32)TriggerDelay);
            lock (_node)
            {
                if (run != _run) return;
                _node.Update();
                _period = SamplingRate / BASE_RATE;
                _target = Math.Max(1, Math.Min((Int32)Math.Round(Duration / 1000.0 / _period), MaxSamplesPerChannel));
                _next = _node.T;
                _count = 0;
                Filling = true;
                State = St.FillingEntries;
            }
            Boolean filling = true;
            while (filling)
            {
                Thread.Sleep(10);
                lock (_node)
                {
                    if (run != _run) return;
                    _node.Update();
                    filling = Filling;
                }
                EventCallback callback = SamplesCallback;
                if (callback != null) callback();
            }
            lock (_node) { if (run != _run) return; State = St.CollectingData; }
            Thread.Sleep(2);
            lock (_node) { if (run == _run) State = St.Complete; }
        }

        /// <summary>Called by the node in each loop step while filling.</summary>
        internal void Sample()
        {
            if (_node.T + 1e-9 < _next) return;
            foreach (Entry e in _entries)
            {
                if (e.Mapped && e.Enabled && e.Data.Count < (e.Samples == 0 ? _target : Math.Min(e.Samples, _target)))
                {
                    e.Data.Add(Convert(_node.Get(e.Index, e.Sub), e.DataSize));
                }
            }
            _times.Add(_count * _period * 1000.0);
            _next += _period;
            if (++_count >= _target) Filling = false;
        }

        /// <summary>The sample as the recorder stores it for the entry's data size (EDataSizeManaged order).</summary>
        private static Int32 Convert(Int64 i64Value, Int32 i32DataSize)
        {
            switch (i32DataSize)
            {
                case 0: return (Byte)i64Value;
                case 1: return (UInt16)i64Value;
                case 4: return (SByte)i64Value;
                case 5: return (Int16)i64Value;
                default: return unchecked((Int32)i64Value);
            }
        }

        internal void Stop()
        {
            lock (_node) { _run++; Filling = false; State = St.IDLE; }
        }

        internal List<Double> TimeValues() { lock (_node) { return new List<Double>(_times); } }
        internal List<Int32> Samples(Byte u8Entry) { lock (_node) { return new List<Int32>(EntryAt(u8Entry).Data); } }
    }
}
