/*
 * STAND-IN for the speech engine's interop assembly (TalleRia.Interop.SmIa), which is not available
 * here. It holds only what the library uses: the trace call, which writes one line to standard error,
 * and the language, input channel and error level types, with a few values each.
 */
using System;

namespace TalleRia.Interop.SmIa
{
    public enum SmIaErrorLevel
    {
        IaInfo,
        IaWarning,
        IaError,
        IaFatal
    }

    public enum LanguageId
    {
        Undefined,
        EnglishUS,
        EnglishUK,
        German,
        French
    }

    public enum Bandwidth
    {
        Undefined,
        Narrow,
        Wide
    }

    public enum Resolution
    {
        Undefined,
        Bits8,
        Bits16
    }

    public enum InputChannelId
    {
        Undefined,
        Microphone,
        Telephone,
        Recorder
    }

    public struct SInputChannel
    {
        public Bandwidth bw;
        public Resolution res;
        public InputChannelId type;
    }

    public static class SmIaTrace
    {
        public static void Write(string module, string method, string text, SmIaErrorLevel level)
        {
            Console.Error.WriteLine("{0} {1} {2}: {3}", level, module, method, text);
        }
    }
}
