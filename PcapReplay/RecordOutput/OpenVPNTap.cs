/*
 * Adapts the record-output interface to the static Tap.TapDev, forwarding Init, Write and Close to
 * its same-named calls; parameters are ignored.
 */
namespace Replay.RecordOutput
{
    class OpenVPNTap : IRecordOutput
    {
        #region IRecordOutput Members

        public void SetParameter(object param)
        {
        }

        public void Write(byte[] record)
        {
            Tap.TapDev.Write(record);
        }

        public bool Init()
        {
            Tap.TapDev.Init();
            // Reports success unconditionally, whatever TapDev.Init did, provided it returned
            // without throwing.
            return true;
        }

        public void Close()
        {
            Tap.TapDev.Close();
        }

        #endregion

        public override string ToString()
        {
            return "OpenVPN Tap";
        }
    }
}
