// Stand-in for the register memory of an MPR or a GALTETOR electricity meter (a device, not its
// firmware): the holding registers the drivers read and write, and the record memories with their
// pointers. Records are generated from MeterOptions.
using System;
using System.Collections.Generic;

namespace MeterStandIn
{
    /// <summary>
    /// Holding registers by reference number (1-based, as the drivers write them; PDU address = ref - 1).
    /// Every access takes the one lock.
    /// </summary>
    internal sealed class MeterMemory
    {
        #region [Record memory]
        /// <summary>One record type: where it is read, where its pointer is set, how a record is built.</summary>
        private sealed class RecordMemory
        {
            public int ReadRef;            // first register of the record block
            public int Length;             // registers of one block
            public int IndexRef;           // pointer write: pair [hi, lo] (MPR events: one register)
            public bool SingleIndex;
            public int TimeRef;            // GALTETOR log time write [hi, lo]; 0 = none
            public Func<int, ushort[]> Build; // record i (0 = newest) -> block
            public int Pointer;
        }
        #endregion

        #region [Fields]
        private readonly object _lock = new object();
        private readonly ushort[] _regs = new ushort[65538];
        private readonly List<RecordMemory> _records = new List<RecordMemory>();
        private readonly Family _family;
        private readonly int _count;
        private readonly int _periodSeconds;
        private readonly long _endUnix;
        #endregion

        #region [Ctor]
        internal MeterMemory(MeterOptions o)
        {
            _family = o.Family;
            _count = o.Count;
            _periodSeconds = o.PeriodMinutes * 60;
            _endUnix = new DateTimeOffset(DateTime.SpecifyKind(o.End, DateTimeKind.Local)).ToUnixTimeSeconds();

            int[] periods = _family == Family.MPR ? new[] { 1, 5, 10, 15, 20, 30, 60 } : new[] { 1, 2, 5, 10, 15, 20, 30, 60 };
            int code = Array.IndexOf(periods, o.PeriodMinutes);
            if (code < 0)
                throw new ArgumentException($"PeriodMinutes {o.PeriodMinutes} is not a {_family} period ({string.Join(", ", periods)})");

            SetDeviceInfo(o);
            if (_family == Family.MPR)
                SetupMpr((ushort)code);
            else
                SetupGaltetor((ushort)code);
        }
        #endregion

        #region [Fixed blocks]
        private void SetDeviceInfo(MeterOptions o)
        {
            // ref 60417 x16: id, version (high byte), serial, SW, HW, Modbus table, boot loader, dates.
            int n = 60417;
            _regs[n] = o.DeviceId != 0 ? o.DeviceId : _family == Family.MPR ? (ushort)0xA107 : (ushort)0xC103;
            _regs[n + 1] = _family == Family.MPR ? (ushort)0x0901 : (ushort)0x0101;
            PutU32(_regs, n + 2, o.SerialNumber);
            PutU32(_regs, n + 4, Version(o.SoftwareVersion ?? (_family == Family.MPR ? "1.5.0" : "1.2.0")));
            PutU32(_regs, n + 6, Version("1.0.0"));
            PutU32(_regs, n + 8, _family == Family.MPR ? 3u : Version("1.0.3"));
            PutU32(_regs, n + 10, _family == Family.MPR ? 2u : Version("1.0.2"));
            PutU32(_regs, n + 12, 1704067200u);   // fabrication 2024-01-01 00:00 UTC
            PutU32(_regs, n + 14, 1704153600u);   // calibration 2024-01-02 00:00 UTC
        }

        private static uint Version(string text)
        {
            // "major.minor.patch" -> bytes b2.b1.b0 of the 32-bit word
            string[] p = text.Split('.');
            return (uint)(byte.Parse(p[0]) << 16 | byte.Parse(p[1]) << 8 | byte.Parse(p[2]));
        }

        private void SetupMpr(ushort code)
        {
            // Network settings ref 16385 x18
            ushort[] net = { 0, 1, 100, 0, 100, 0, 400, 15, 15, 1, 0, 0, 230, 5, 900, 20, 1100, 20 };
            net.CopyTo(_regs, 16385);
            // Record settings ref 21001 x18: (enable, sync, period code) for Profile, Current,
            // Voltage, Power, THD, Temperature.
            for (int g = 0; g < 6; g++)
            {
                _regs[21001 + g * 3] = 1;
                _regs[21002 + g * 3] = 1;
                _regs[21003 + g * 3] = code;
            }

            AddMpr(23001, 28, 21209, true, new[] { S('F', 9, 100), S('W', 4, 1) });
            AddMpr(24001, 30, 21205, true, new[] { S('U', 12, 5000) });
            AddMpr(25001, 54, 21201, true, new[] { S('U', 7, 2300), S('U', 1, 5000), S('U', 7, 2350), S('U', 1, 5010), S('U', 7, 2250), S('U', 1, 4990) });
            AddMpr(26001, 64, 21203, true, new[] { S('F', 8, 1000), S('I', 5, 900), S('F', 8, 1200), S('F', 8, 800) });
            AddMpr(27001, 60, 21207, true, new[] { S('U', 27, 30) });
            AddMpr(28001, 30, 21211, false, new[] { S('I', 12, 250) });
            _records.Add(new RecordMemory { ReadRef = 8017, Length = 19, IndexRef = 8001, SingleIndex = true, Build = MprEvent });
        }

        private void SetupGaltetor(ushort code)
        {
            // Network settings 0x4001 x46 (alarm blocks 0x402F, 0x406F stay zero: alarms disabled)
            int n = 0x4001;
            PutU32(_regs, n + 0, 0);          // network type 3P4W
            PutU32(_regs, n + 2, 0);          // no voltage transformer
            PutF32(_regs, n + 4, 400f);       // VT primary
            PutF32(_regs, n + 6, 100f);       // VT secondary
            PutF32(_regs, n + 8, 100f);       // CT primary
            PutF32(_regs, n + 10, 1f);        // CT secondary (1 = 5 A)
            PutF32(_regs, n + 12, 100f);
            PutF32(_regs, n + 14, 1f);
            PutF32(_regs, n + 16, 5f);        // nominal current
            PutF32(_regs, n + 18, 230f);      // nominal voltage
            PutU32(_regs, n + 20, 0);         // 50 Hz
            PutU32(_regs, n + 22, 0);
            PutU32(_regs, n + 24, 15);        // demand times, minutes
            PutU32(_regs, n + 26, 15);
            PutU32(_regs, n + 28, 1);         // English
            PutU32(_regs, n + 30, 50);
            PutU32(_regs, n + 32, 2);
            PutU32(_regs, n + 40, 1);         // Modbus address
            PutU32(_regs, n + 42, 9600);
            // Record settings 0x4C01 x20: [enable, period code] for Profile, Voltage, Current, Power, THD
            for (int g = 0; g < 5; g++)
            {
                PutU32(_regs, 0x4C01 + g * 4, 1);
                PutU32(_regs, 0x4C03 + g * 4, code);
            }

            AddGaltetor(0x3041, 26, 0, new[] { S('F', 10, 100) });
            AddGaltetor(0x3101, 60, 1, new[] { S('F', 7, 230), S('F', 1, 50), S('F', 1, 1), S('F', 7, 240), S('F', 1, 51), S('F', 1, 2), S('F', 7, 220), S('F', 1, 49), S('F', 1, 0) });
            AddGaltetor(0x3181, 48, 2, new[] { S('F', 21, 5) });
            AddGaltetor(0x3201, 86, 3, new[] { S('F', 40, 1000) });
            AddGaltetor(0x3281, 86, 4, new[] { S('F', 40, 2000) });
            AddGaltetor(0x3301, 86, 5, new[] { S('F', 40, 500) });
            AddGaltetor(0x3381, 90, 6, new[] { S('F', 42, 3) });
            _records.Add(new RecordMemory { ReadRef = 0x3B01, Length = 26, IndexRef = 0x4CAB, TimeRef = 0x4D2B, Build = GaltetorEvent, Pointer = _count });
        }
        #endregion

        #region [Record builders]
        /// <summary>A run of values after the header: type (U u32, I i32, F float, W u16), count, base.</summary>
        private struct Seg { public char Type; public int Count; public int Base; }
        private static Seg S(char type, int count, int b) => new Seg { Type = type, Count = count, Base = b };

        /// <summary>
        /// Value k of a run in record i: integers base + 10k + i (raw, before the driver's scaling),
        /// floats base + 10k + i + 0.5.
        /// </summary>
        private static int Fill(ushort[] buf, int n, Seg[] segs, int i)
        {
            foreach (Seg s in segs)
                for (int k = 0; k < s.Count; k++)
                {
                    int v = s.Base + 10 * k + i;
                    switch (s.Type)
                    {
                        case 'F': PutF32(buf, n, v + 0.5f); n += 2; break;
                        case 'W': buf[n++] = (ushort)v; break;
                        default: PutU32(buf, n, (uint)v); n += 2; break;
                    }
                }
            return n;
        }

        private uint EndOf(int i) => (uint)(_endUnix - (long)i * _periodSeconds);
        private uint StartOf(int i) => (uint)(_endUnix - (long)(i + 1) * _periodSeconds);

        private void AddMpr(int readRef, int length, int indexRef, bool endFirst, Seg[] segs)
        {
            _records.Add(new RecordMemory
            {
                ReadRef = readRef, Length = length, IndexRef = indexRef,
                Build = i =>
                {
                    // END 0-1, START 2-3 (Temperature: START first), values, RecordIndex in the last two.
                    var buf = new ushort[length];
                    PutU32(buf, 0, endFirst ? EndOf(i) : StartOf(i));
                    PutU32(buf, 2, endFirst ? StartOf(i) : EndOf(i));
                    if (Fill(buf, 4, segs, i) != length - 2)
                        throw new InvalidOperationException($"layout of {readRef} does not fill {length} registers");
                    PutU32(buf, length - 2, (uint)i);
                    return buf;
                }
            });
        }

        private void AddGaltetor(int readRef, int length, int slot, Seg[] segs)
        {
            _records.Add(new RecordMemory
            {
                ReadRef = readRef, Length = length, IndexRef = 0x4C81 + slot * 2, TimeRef = 0x4D01 + slot * 2,
                Pointer = _count,
                Build = i =>
                {
                    // END 0-1, START 2-3, RecordIndex 4-5 (1..N, N newest), floats from 6.
                    var buf = new ushort[length];
                    PutU32(buf, 0, EndOf(i));
                    PutU32(buf, 2, StartOf(i));
                    PutU32(buf, 4, (uint)(_count - i));
                    if (Fill(buf, 6, segs, i) != length)
                        throw new InvalidOperationException($"layout of {readRef} does not fill {length} registers");
                    return buf;
                }
            });
        }

        // MPR event types the driver's converter names: Interrupt, Sag, Swell, Alarm (low, high), Time, Setup, Reset.
        private static readonly ushort[] MprEventTypes = { 256, 1024, 1280, 1537, 1538, 1792, 2048, 2304 };

        private ushort[] MprEvent(int i)
        {
            var buf = new ushort[19];
            ushort type = MprEventTypes[i % MprEventTypes.Length];
            PutU32(buf, 0, StartOf(i));
            PutU32(buf, 2, EndOf(i));
            PutU32(buf, 4, (uint)_periodSeconds);                 // duration
            buf[6] = 1;                                            // cycle
            buf[7] = type;
            buf[8] = type >= 1792 ? (ushort)2 : (ushort)0x0007;    // Communication / phases L123
            buf[9] = type == 2304 ? (ushort)5 : (ushort)0;         // Reset: MMaxR, MDemandR; Alarm: VLN
            PutF32(buf, 10, 240.5f + i);                           // High
            PutF32(buf, 12, 200.5f + i);                           // Low
            PutF32(buf, 14, 250.5f + i);                           // HighValue
            PutF32(buf, 16, 190.5f + i);                           // LowValue
            buf[18] = (ushort)i;                                   // RecordIndex
            return buf;
        }

        // GALTETOR: log types AlarmStart, AlarmEnd, EventLog; alarm codes OVERVOLTAGE, UNDERVOLTAGE,
        // USERALARM1, L1VOLTAGELOSS; system log codes PORESET, SETUPCHANGE, CLOCKCHANGE (+1000 in the enum).
        private static readonly ushort[] GaltetorAlarms = { 13, 14, 24, 1 };
        private static readonly ushort[] GaltetorLogs = { 1, 5, 9 };

        private ushort[] GaltetorEvent(int i)
        {
            var buf = new ushort[26];
            ushort logType = (ushort)(1 + i % 3);
            PutU32(buf, 0, EndOf(i));
            PutU32(buf, 2, StartOf(i));
            PutU32(buf, 4, (uint)(_count - i));
            PutF32(buf, 6, _periodSeconds);                        // duration
            buf[8] = logType;
            buf[9] = logType == 3 ? GaltetorLogs[i / 3 % 3] : GaltetorAlarms[i / 3 % 4];
            PutU32(buf, 10, logType == 3 ? 25u : 7u);              // MODBUSSOURCE / L1L2L3
            PutU32(buf, 12, 0);                                    // param1 VLN (user alarms)
            PutU32(buf, 14, 0);                                    // param2 High
            PutF32(buf, 16, 250.5f + i);                           // HighTresValue
            PutF32(buf, 18, 190.5f + i);                           // LowTresValue
            PutF32(buf, 20, 255.5f + i);                           // MaxHighValue
            PutF32(buf, 22, 185.5f + i);                           // MaxLowValue
            PutU32(buf, 24, (uint)(_count - i));                   // AlarmIndex
            return buf;
        }
        #endregion

        #region [Access]
        internal ushort[] Read(int startRef, int count)
        {
            lock (_lock)
            {
                var result = new ushort[count];
                RecordMemory rec = _records.Find(r => r.ReadRef == startRef);
                if (rec != null)
                {
                    ushort[] block = NextBlock(rec);
                    Array.Copy(block, result, Math.Min(count, block.Length));
                    return result;
                }
                for (int k = 0; k < count; k++)
                    result[k] = startRef + k < _regs.Length ? _regs[startRef + k] : (ushort)0;
                return result;
            }
        }

        internal void Write(int startRef, ushort[] values)
        {
            lock (_lock)
            {
                for (int k = 0; k < values.Length && startRef + k < _regs.Length; k++)
                    _regs[startRef + k] = values[k];
                int last = startRef + values.Length - 1;
                foreach (RecordMemory rec in _records)
                {
                    int indexLast = rec.IndexRef + (rec.SingleIndex ? 0 : 1);
                    if (startRef <= indexLast && last >= rec.IndexRef)
                        SetIndex(rec, rec.SingleIndex ? _regs[rec.IndexRef] : U32(rec.IndexRef));
                    if (rec.TimeRef != 0 && startRef <= rec.TimeRef + 1 && last >= rec.TimeRef)
                        SetTime(rec, U32(rec.TimeRef));
                }
            }
        }

        private uint U32(int n) => (uint)(_regs[n] << 16 | _regs[n + 1]);

        /// <summary>
        /// MPR: pointer = index, 0 newest; past the last selects the oldest.
        /// GALTETOR: pointer = RecordIndex 1..N; past N selects the newest, 0 stays 0 (the end).
        /// </summary>
        private void SetIndex(RecordMemory rec, uint index)
        {
            if (_family == Family.MPR)
                rec.Pointer = index >= (uint)_count ? _count - 1 : (int)index;
            else
                rec.Pointer = index > (uint)_count ? _count : (int)index;
        }

        /// <summary>GALTETOR: the newest record with START <= T; none gives pointer 0.</summary>
        private void SetTime(RecordMemory rec, uint t)
        {
            long behind = _endUnix - t;                       // seconds from T to the newest END
            long i = behind <= _periodSeconds ? 0 : (behind + _periodSeconds - 1) / _periodSeconds - 1;
            rec.Pointer = i >= _count ? 0 : _count - (int)i;
        }

        private ushort[] NextBlock(RecordMemory rec)
        {
            if (_family == Family.MPR)
            {
                if (rec.Pointer >= _count)
                {
                    // Past the oldest: all zero, RecordIndex = pointer.
                    var end = new ushort[rec.Length];
                    if (rec.SingleIndex)
                        end[rec.Length - 1] = (ushort)rec.Pointer;
                    else
                        PutU32(end, rec.Length - 2, (uint)rec.Pointer);
                    return end;
                }
                ushort[] block = rec.Build(rec.Pointer);
                rec.Pointer++;
                return block;
            }
            if (rec.Pointer <= 0)
            {
                var end = new ushort[rec.Length];
                Array.Fill(end, ushort.MaxValue);
                return end;
            }
            ushort[] b = rec.Build(_count - rec.Pointer);
            rec.Pointer--;
            return b;
        }
        #endregion

        #region [Encoding]
        /// <summary>u32 high word first.</summary>
        internal static void PutU32(ushort[] buf, int n, uint v)
        {
            buf[n] = (ushort)(v >> 16);
            buf[n + 1] = (ushort)v;
        }

        /// <summary>IEEE float: low word at n, high word at n+1.</summary>
        internal static void PutF32(ushort[] buf, int n, float f)
        {
            uint bits = BitConverter.SingleToUInt32Bits(f);
            buf[n] = (ushort)bits;
            buf[n + 1] = (ushort)(bits >> 16);
        }
        #endregion
    }
}
