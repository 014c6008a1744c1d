/*
 * Windows Forms form that keeps the KimaldiConnector passed to its constructor and holds a device
 * name and IP address that callers set and read through properties.
 */
using System;
using System.Windows.Forms;
using static Kimaldi.BioNet;

namespace KimaldiConnectorForm
{
    public partial class KimaldiConnectorForm : Form
    {
        private KimaldiConnector _kimaldiConnector;
        /// <summary>
        /// Plain backing fields, null until assigned; values are stored exactly as given, with no
        /// parsing or checking.
        /// </summary>
        private string _devName;
        private string _devIp;

        public string DevName { 
            get 
            { 
                return _devName; 
            } 
            set 
            { 
                _devName = value; 
            } 
        }

        public string DevIp { 
            get 
            { 
                return _devIp; 
            } 
            set 
            { 
                _devIp = value; 
            } 
        }

        /// <summary>
        /// The connector is stored before InitializeComponent runs; Dispose releases only the
        /// designer components, so the connector is not disposed by this form.
        /// </summary>
        public KimaldiConnectorForm(KimaldiConnector kimaldiConnector)
        {
            _kimaldiConnector = kimaldiConnector;
            InitializeComponent();
        }

        /// <summary>
        /// These handler parameter types come from Kimaldi.BioNet, which the using static directive
        /// brings into scope.
        /// </summary>
        private void kimaldiControl_OnTrack(object sender, OnTrackEventHandler e)
        {
        }

        private void kimaldiControl_NodeTimeOut(object sender, NodeTimeOutEventHandler e)
        {
        }

        private void kimaldiControl_AnsInputUART(object sender, AnsInputUARTEventHandler e)
        {
        }

        private void kimaldiControl_OnDigitalInput(object sender, OnDigitalInputEventHandler e)
        {
        }

        private void kimaldiControl_TCPClose(object sender, EventArgs e)
        {
        }

        private void kimaldiControl_AnsHotReset(object sender, AnsHotResetEventHandler e)
        {
        }
    }
}
