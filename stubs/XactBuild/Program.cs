// Stand-in for Microsoft's XACT build tool (XactBld), which cannot run here. It writes the three files MonoGame's
// AudioEngine, WaveBank and SoundBank read: Vellavex.xgs (categories, variables, RPC curves), Vellavex.xwb (silent
// 16-bit PCM placeholder waves, one per cue) and Vellavex.xsb (one cue per Game1.PlaySound name). No timestamps or
// CRCs are written (MonoGame reads neither), so a rebuild gives the same bytes.
// Usage: dotnet run --project stubs/XactBuild -- Content/Audio
using System;
using System.IO;
using System.Text;

namespace Vellavex.XactBuild
{
    static class Program
    {
        #region Project

        const string c_s_name = "Vellavex"; // wave bank and sound bank name (the sound bank finds its waves by it)
        const int c_i_rate = 8000; // placeholder waves: mono, 16 bit, silent
        const byte c_b_zeroDb = 0xB4; // XACT's volume byte for 0 dB
        const ushort c_us_default = 1, c_us_fx = 3, c_us_game = 4;

        // Categories: Global, Default and Music are the ones every XACT project has; FX and Game are the game's.
        static readonly string[] s_s_categories = { "Global", "Default", "Music", "FX", "Game" };

        // Variables: name, flags (1 public, 2 read-only, 4 per cue instance, 8 reserved), initial, minimum, maximum.
        static readonly (string, byte, float, float, float)[] s_t_variables =
        {
            ("SpeedOfSound", 0x09, 343.5f, 0f, 1000000f),
            ("AttackTime", 0x0D, 0f, 0f, 80000f),
            ("Distance", 0x0D, 0f, 0f, 1000000f),
            ("DopplerPitchScalar", 0x0D, 1f, 0f, 4f),
            ("NumCueInstances", 0x0F, 0f, 0f, 1024f),
            ("OrientationAngle", 0x0D, 0f, -180f, 180f),
            ("ReleaseTime", 0x0D, 0f, 0f, 80000f),
            ("Ausdauer", 0x05, 200f, 0f, 200f),
        };

        // RPC curves: variable index, parameter (0 volume in 1/100 dB, 1 pitch), points (position, value), all linear.
        static readonly (ushort, ushort, float[])[] s_t_curves =
        {
            (2, 0, new float[] { 0f, 0f, 360f, -1200f, 720f, -9600f }), // Distance: silent from 720 on
            (7, 1, new float[] { 0f, -500f, 200f, 0f }), // Ausdauer: lower pitch when exhausted
        };

        // Cues: name, category, seconds, looping (the code stops it), RPC curve (-1: none).
        static readonly (string, ushort, float, bool, int)[] s_t_cues =
        {
            ("AufprallPlattform", c_us_fx, 0.25f, false, -1),
            ("AusdauerAlle", c_us_fx, 0.25f, false, 1),
            ("Burn", c_us_fx, 0.25f, false, -1),
            ("CloudHappy", c_us_fx, 0.25f, false, -1),
            ("CloudSad", c_us_game, 1f, true, 0),
            ("CloudWakeUp", c_us_fx, 0.25f, false, -1),
            ("Death", c_us_fx, 0.25f, false, -1),
            ("Endboss", c_us_fx, 2f, false, -1),
            ("EndbossHit", c_us_fx, 0.25f, false, -1),
            ("EndbossThunder", c_us_fx, 0.25f, false, -1),
            ("EnterWaterfall", c_us_fx, 0.25f, false, -1),
            ("ExitWaterfall", c_us_fx, 0.25f, false, -1),
            ("GameplayLoop", c_us_game, 1f, true, -1),
            ("GameStart", c_us_fx, 0.25f, false, -1),
            ("Lightening_Idle", c_us_game, 1f, true, 0),
            ("Lightening_Shock", c_us_fx, 0.25f, false, -1),
            ("MenuCancelled", c_us_default, 0.25f, false, -1),
            ("MenuMusic", c_us_default, 1f, true, -1),
            ("MenuScroll", c_us_default, 0.25f, false, -1),
            ("MenuStart", c_us_default, 0.25f, false, -1),
            ("OpenScroll", c_us_default, 0.25f, false, -1),
            ("RespawnGong", c_us_fx, 0.25f, false, -1),
            ("RespawnMonk", c_us_fx, 1f, true, -1),
            ("Stunned", c_us_fx, 1f, true, -1),
            ("SuperJumpJet", c_us_fx, 0.25f, false, -1),
            ("SuperJumpLoad", c_us_fx, 0.25f, false, -1),
            ("Swimming", c_us_fx, 0.25f, false, -1),
            ("Trick", c_us_fx, 0.25f, false, -1),
            ("Waterfall", c_us_game, 1f, true, -1),
        };

        #endregion

        #region Main

        static int Main(string[] p_s_args)
        {
            string t_s_dir = p_s_args.Length > 0 ? p_s_args[0] : Path.Combine("Content", "Audio");
            Directory.CreateDirectory(t_s_dir);
            uint[] t_ui_curveOffsets = WriteSettings(Path.Combine(t_s_dir, c_s_name + ".xgs"));
            WriteWaveBank(Path.Combine(t_s_dir, c_s_name + ".xwb"));
            WriteSoundBank(Path.Combine(t_s_dir, c_s_name + ".xsb"), t_ui_curveOffsets);
            Console.WriteLine("XactBuild: wrote " + c_s_name + ".xgs/.xwb/.xsb (" + s_t_cues.Length + " cues) to " + t_s_dir);
            return 0;
        }

        #endregion

        #region Helpers

        static void Patch(BinaryWriter p_w, long p_l_at, uint p_ui_value)
        {
            long t_l_end = p_w.BaseStream.Position;
            p_w.BaseStream.Position = p_l_at;
            p_w.Write(p_ui_value);
            p_w.BaseStream.Position = t_l_end;
        }

        static uint Here(BinaryWriter p_w)
        {
            return (uint)p_w.BaseStream.Position;
        }

        static void WriteFixed(BinaryWriter p_w, string p_s_text, int p_i_length)
        {
            byte[] t_b_bytes = new byte[p_i_length];
            Encoding.ASCII.GetBytes(p_s_text, 0, p_s_text.Length, t_b_bytes, 0);
            p_w.Write(t_b_bytes);
        }

        static void WriteStrings(BinaryWriter p_w, string[] p_s_texts)
        {
            foreach (string t_s_text in p_s_texts)
            {
                p_w.Write(Encoding.ASCII.GetBytes(t_s_text + "\0"));
            }
        }

        static void WriteFileHeader(BinaryWriter p_w, uint p_ui_magic, ushort p_us_format)
        {
            p_w.Write(p_ui_magic);
            p_w.Write((ushort)46); // tool version
            p_w.Write(p_us_format);
            p_w.Write((ushort)0); // CRC (not checked by MonoGame)
            p_w.Write(0L); // last modified (FILETIME)
            p_w.Write((byte)1); // platform
        }

        static void Save(string p_s_path, MemoryStream p_ms)
        {
            File.WriteAllBytes(p_s_path, p_ms.ToArray());
        }

        #endregion

        #region Global settings (.xgs)

        static uint[] WriteSettings(string p_s_path)
        {
            MemoryStream t_ms = new MemoryStream();
            BinaryWriter t_w = new BinaryWriter(t_ms);
            WriteFileHeader(t_w, 0x46534758, 42); // "XGSF"
            t_w.Write((ushort)s_s_categories.Length);
            t_w.Write((ushort)s_t_variables.Length);
            t_w.Write((ushort)0x16);
            t_w.Write((ushort)0x16);
            t_w.Write((ushort)s_t_curves.Length);
            t_w.Write((ushort)0); // DSP presets
            t_w.Write((ushort)0); // DSP parameters
            long t_l_table = t_ms.Position; // 11 offsets; unused ones stay 0xFFFFFFFF
            for (int i = 0; i < 11; i++)
            {
                t_w.Write(uint.MaxValue);
            }

            Patch(t_w, t_l_table, Here(t_w)); // categories
            for (int i = 0; i < s_s_categories.Length; i++)
            {
                t_w.Write((byte)0xFF); // no instance limit
                t_w.Write((ushort)0); // fade in (ms)
                t_w.Write((ushort)0); // fade out (ms)
                t_w.Write((byte)0); // crossfade type and limit behaviour
                t_w.Write((ushort)(i == 0 ? 0xFFFF : 0)); // parent: Global
                t_w.Write(c_b_zeroDb);
                t_w.Write((byte)(i == 2 ? 0x03 : 0x02)); // public (+ background music)
            }

            Patch(t_w, t_l_table + 4, Here(t_w)); // variables
            foreach ((string, byte, float, float, float) t_v in s_t_variables)
            {
                t_w.Write(t_v.Item2);
                t_w.Write(t_v.Item3);
                t_w.Write(t_v.Item4);
                t_w.Write(t_v.Item5);
            }

            Patch(t_w, t_l_table + 32, Here(t_w)); // RPC curves; sounds refer to them by file offset
            uint[] t_ui_offsets = new uint[s_t_curves.Length];
            for (int i = 0; i < s_t_curves.Length; i++)
            {
                t_ui_offsets[i] = Here(t_w);
                float[] t_f_points = s_t_curves[i].Item3;
                t_w.Write(s_t_curves[i].Item1);
                t_w.Write((byte)(t_f_points.Length / 2));
                t_w.Write(s_t_curves[i].Item2);
                for (int j = 0; j < t_f_points.Length; j += 2)
                {
                    t_w.Write(t_f_points[j]);
                    t_w.Write(t_f_points[j + 1]);
                    t_w.Write((byte)0); // linear
                }
            }

            Patch(t_w, t_l_table + 24, Here(t_w)); // category names
            WriteStrings(t_w, s_s_categories);
            Patch(t_w, t_l_table + 28, Here(t_w)); // variable names
            WriteStrings(t_w, Array.ConvertAll(s_t_variables, t_v => t_v.Item1));
            Save(p_s_path, t_ms);
            return t_ui_offsets;
        }

        #endregion

        #region Wave bank (.xwb)

        static void WriteWaveBank(string p_s_path)
        {
            MemoryStream t_ms = new MemoryStream();
            BinaryWriter t_w = new BinaryWriter(t_ms);
            int t_i_count = s_t_cues.Length, t_i_longest = 0;
            foreach ((string, ushort, float, bool, int) t_c in s_t_cues)
            {
                t_i_longest = Math.Max(t_i_longest, (int)(t_c.Item3 * c_i_rate));
            }

            t_w.Write(0x444E4257u); // "WBND"
            t_w.Write(46); // version
            t_w.Write(44); // header version
            int t_i_metaAt = 52 + 96, t_i_dataAt = t_i_metaAt + 24 * t_i_count;
            int[] t_i_segments = { 52, 96, t_i_metaAt, 24 * t_i_count, t_i_dataAt, 0, t_i_dataAt, 0, t_i_dataAt, 2 * t_i_longest };
            foreach (int t_i_value in t_i_segments)
            {
                t_w.Write(t_i_value); // bank data, entries, seek tables, names, waves
            }

            t_w.Write(0); // flags: in-memory bank, no entry names
            t_w.Write(t_i_count);
            WriteFixed(t_w, c_s_name, 64);
            t_w.Write(24); // entry size
            t_w.Write(0); // entry name size
            t_w.Write(4); // alignment
            t_w.Write(0); // compact format (unused)
            t_w.Write(0L); // build time
            uint t_ui_format = 0u | (1u << 2) | ((uint)c_i_rate << 5) | (2u << 23) | (1u << 31); // PCM, mono, 16 bit
            foreach ((string, ushort, float, bool, int) t_c in s_t_cues)
            {
                int t_i_samples = (int)(t_c.Item3 * c_i_rate);
                t_w.Write(t_i_samples << 4); // flags and duration
                t_w.Write(t_ui_format);
                t_w.Write(0); // all entries share the one silent block
                t_w.Write(2 * t_i_samples);
                t_w.Write(0); // loop region
                t_w.Write(0);
            }

            t_w.Write(new byte[2 * t_i_longest]);
            Save(p_s_path, t_ms);
        }

        #endregion

        #region Sound bank (.xsb)

        static void WriteSoundBank(string p_s_path, uint[] p_ui_curveOffsets)
        {
            MemoryStream t_ms = new MemoryStream();
            BinaryWriter t_w = new BinaryWriter(t_ms);
            int t_i_count = s_t_cues.Length;
            string[] t_s_names = Array.ConvertAll(s_t_cues, t_c => t_c.Item1);
            int t_i_namesLength = Encoding.ASCII.GetByteCount(string.Join("\0", t_s_names)) + 1;

            WriteFileHeader(t_w, 0x4B424453, 43); // "SDBK"
            t_w.Write((ushort)t_i_count); // simple cues
            t_w.Write((ushort)0); // complex cues
            t_w.Write((ushort)0);
            t_w.Write((ushort)t_i_count); // all cues
            t_w.Write((byte)1); // wave banks
            t_w.Write((ushort)t_i_count); // sounds
            t_w.Write((ushort)t_i_namesLength);
            t_w.Write((ushort)0);
            long t_l_table = t_ms.Position; // 10 offsets; unused ones stay 0xFFFFFFFF
            for (int i = 0; i < 10; i++)
            {
                t_w.Write(uint.MaxValue);
            }
            WriteFixed(t_w, c_s_name, 64);

            Patch(t_w, t_l_table + 24, Here(t_w)); // wave bank names
            WriteFixed(t_w, c_s_name, 64);

            Patch(t_w, t_l_table, Here(t_w)); // simple cues: flags, sound offset
            long t_l_cues = t_ms.Position;
            for (int i = 0; i < t_i_count; i++)
            {
                t_w.Write((byte)0);
                t_w.Write(uint.MaxValue);
            }

            Patch(t_w, t_l_table + 8, Here(t_w)); // cue names, in cue order
            WriteStrings(t_w, t_s_names);

            Patch(t_w, t_l_table + 36, Here(t_w)); // sounds
            for (int i = 0; i < t_i_count; i++)
            {
                (string, ushort, float, bool, int) t_c = s_t_cues[i];
                Patch(t_w, t_l_cues + 5 * i + 1, Here(t_w));
                // A looping cue is a complex sound: one clip whose play-wave event loops forever (255).
                t_w.Write((byte)((t_c.Item4 ? 0x01 : 0) | (t_c.Item5 >= 0 ? 0x02 : 0)));
                t_w.Write(t_c.Item2); // category
                t_w.Write(c_b_zeroDb);
                t_w.Write((short)0); // pitch
                t_w.Write((byte)0); // priority
                t_w.Write((ushort)0); // filter
                if (t_c.Item4)
                {
                    t_w.Write((byte)1); // clips
                }
                else
                {
                    t_w.Write((ushort)i); // track
                    t_w.Write((byte)0); // wave bank
                }
                if (t_c.Item5 >= 0)
                {
                    t_w.Write((ushort)7); // RPC block length, one curve
                    t_w.Write((byte)1);
                    t_w.Write(p_ui_curveOffsets[t_c.Item5]);
                }
                if (t_c.Item4)
                {
                    t_w.Write(c_b_zeroDb); // clip volume
                    t_w.Write(Here(t_w) + 8); // clip events follow the clip entry
                    t_w.Write((ushort)0); // filter flags and Q
                    t_w.Write((ushort)0); // filter frequency
                    t_w.Write((byte)1); // events
                    t_w.Write(1u); // play wave, at 0 ms
                    t_w.Write((ushort)0); // random offset
                    t_w.Write((byte)0);
                    t_w.Write((byte)0); // event flags
                    t_w.Write((ushort)i); // track
                    t_w.Write((byte)0); // wave bank
                    t_w.Write((byte)255); // loop count: forever
                    t_w.Write((ushort)0); // pan angle
                    t_w.Write((ushort)0); // pan arc
                }
            }
            Save(p_s_path, t_ms);
        }

        #endregion
    }
}
