// A stand-in for the SolnoLor dongle, which these machines lack: the HidSharp stream of a
// stand-in dongle; each output report written is answered by the next read.
using System;
using HidSharp;

namespace Solnolor.Net.Stubs
{
    class StandInStream : HidStream
    {
        readonly StandInDongle Dongle;
        byte[] Answer;

        internal StandInStream(StandInDongle dongle) : base(dongle)
        {
            Dongle = dongle;
        }

        public override int ReadTimeout { get; set; }

        public override int WriteTimeout { get; set; }

        public override void Write(byte[] buffer, int offset, int count)
        {
            byte[] report = new byte[count];
            Array.Copy(buffer, offset, report, 0, count);
            Answer = Dongle.Answer(report);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // nothing written: nothing to answer
            if (Answer == null)
            {
                throw new TimeoutException();
            }

            count = Math.Min(count, Answer.Length);
            Array.Copy(Answer, 0, buffer, offset, count);
            Answer = null;
            return count;
        }

        public override void GetFeature(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override void SetFeature(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
    }
}
