/*
 * Main window that builds a replay pipeline from four choices: a trace provider supplies a stream,
 * a dissector splits it into records, a tunnel passes the records on and an output receives them.
 * Start creates one of each, lets the user edit the provider's parameters, opens the provider and
 * wires dissector, tunnel and output together. The tunnel then runs either on the UI thread or on
 * a background thread, which is aborted when the window closes.
 */
using System;
using System.Windows.Forms;
using Replay.RecordOutput;
using Replay.InternalTunnel;
using Replay.TracefileDissectors;
using Replay.TracefileProviders;
using System.Threading;

namespace Replay {
    public partial class Main : Form {
        public Main() {
            InitializeComponent();
        }
        protected Thread mTunnelThread;

        /// <summary>
        /// The lists hold Type objects rather than instances, so each Start makes fresh instances;
        /// index 0 is preselected so every list has a selection before Start is clicked.
        /// </summary>
        private void Main_Load(object sender, EventArgs e) {
            cBStream.Items.Add(typeof(FileStreamProvider));
            cBStream.Items.Add(typeof(NetworkStreamProvider));
            
            cBDissector.Items.Add(typeof(PCapDumpFile));

            cBTunneler.Items.Add(typeof(RecordThrower));
            
            cBOutput.Items.Add(typeof(OpenVPNTap));

            cBStream.SelectedIndex = 0;
            cBDissector.SelectedIndex = 0;
            cBTunneler.SelectedIndex = 0;
            cBOutput.SelectedIndex = 0;

        }

        private void bRunCustom_Click(object sender, EventArgs e) {
            ITraceProvider tp = (ITraceProvider)Activator.CreateInstance((Type)cBStream.Items[cBStream.SelectedIndex]);
            ITraceDissector td = (ITraceDissector)Activator.CreateInstance((Type)cBDissector.Items[cBDissector.SelectedIndex]);
            IRecordTunnel rt = (IRecordTunnel)Activator.CreateInstance((Type)cBTunneler.Items[cBTunneler.SelectedIndex]);
            IRecordOutput ro = (IRecordOutput)Activator.CreateInstance((Type)cBOutput.Items[cBOutput.SelectedIndex]);

            // The dialog edits the provider's default map in place and returns that same map as
            // Result, so values typed there become the provider's parameters.
            EditParameters ep = new EditParameters(tp.ParameterMap());
            ep.ShowDialog();
            tp.SetParameter(ep.Result);
            ep.Dispose();

            if (!tp.Open()) {
                MessageBox.Show("Could not open stream.");
                return;
            }

            try {
                td.Initialize(tp);
                rt.SetInput(td);
                rt.SetOutput(ro);
                if (rt is RecordThrower) {
                    // The fixed MAC addresses and the IP protocol number fill the header that
                    // RecordThrower prepends to records of link type 14.
                    rt.SetParameter(new RecordThrower.RecordThrowerConfiguration {
                        Realtime = this.cBRealtime.Checked,
                        DestinationMAC = new Byte[] { 0x0, 0x0, 0x0, 0x0, 0x0, 0x2 },
                        SourceMAC = new Byte[] { 0x0, 0x0, 0x0, 0x0, 0x0, 0x1 },
                        Protocol = RecordThrower.RecordThrowerConfiguration.IP
                    });
                }
                ro.Init();
                // Without the thread option, Run blocks the UI thread until the whole capture has
                // been replayed. Exceptions raised on the worker thread are handed to the UI thread.
                if (cBThread.Checked)
                    mTunnelThread = RunAsThread(rt, ro);
                else
                    rt.Run();
            } catch (Exception ex) {
                // Only failures after a successful open reach here; the provider is closed here
                // and the output by ShowFailure.
                tp.Close();
                ShowFailure(ex, ro);
            }
        }

        protected void ShowFailure(Exception ex, IRecordOutput ro) {
            MessageBox.Show(ex.Message);
            ro.Close();
        }

        protected Thread RunAsThread(IRecordTunnel tunnel, IRecordOutput output) {
            Thread ret = new Thread(() => {
                // A ThreadAbortException from the abort at window close passes through the filter
                // unreported; other failures are posted with BeginInvoke to the UI thread, where
                // ShowFailure shows the message and closes the output.
                try { tunnel.Run(); } catch (Exception ex) when (!(ex is ThreadAbortException)) {
                    BeginInvoke((Action)(() => ShowFailure(ex, output)));
                }
            });
            // A background thread, so a replay left running by an earlier Start does not keep the
            // process alive once the window is closed.
            ret.IsBackground = true;
            ret.Start();
            return ret;
        }

        private void Main_FormClosing(object sender, FormClosingEventArgs e) {
            if (mTunnelThread != null && mTunnelThread.IsAlive)
                mTunnelThread.Abort();
        }
    }
}
