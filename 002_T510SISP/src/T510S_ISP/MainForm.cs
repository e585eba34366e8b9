using System;
using System.Drawing;
using System.Windows.Forms;
using USB2550HidTest.Forms;

namespace T510S_ISP
{
    /// <summary>
    /// The main window: reads the versions, tests the LED and sets ISP mode on the cameras that
    /// UVCExtensionMethod listed at start.
    /// </summary>
    public class MainForm : Form
    {
        private readonly UVCExtensionMethod m_UVCExtension = new UVCExtensionMethod();
        private readonly Label m_StatusLabel = new Label();
        private readonly TextBox m_VersionTextBox = new TextBox();

        public MainForm()
        {
            Text = "T510S ISP";
            ClientSize = new Size(360, 200);

            // Init appends to the camera list, so it runs only once.
            m_UVCExtension.Init();
            m_StatusLabel.SetBounds(12, 12, 336, 20);
            m_StatusLabel.Text = m_UVCExtension.bIsAnyDeviceExist() ? "Camera found" : "No device";
            Controls.Add(m_StatusLabel);

            AddButton("Read version", 12, () =>
                m_VersionTextBox.Lines = new[] { m_UVCExtension.GetUpdateVersion(1), m_UVCExtension.GetUpdateVersion(2), m_UVCExtension.GetUpdateVersion(3) });
            AddButton("LED test", 128, m_UVCExtension.SetLedControll2Nuc100);
            AddButton("ISP mode", 244, m_UVCExtension.SetIt6350IspMode);

            m_VersionTextBox.Multiline = true;
            m_VersionTextBox.ReadOnly = true;
            m_VersionTextBox.SetBounds(12, 76, 336, 112);
            Controls.Add(m_VersionTextBox);
        }

        private void AddButton(string strText, int nLeft, Action oAction)
        {
            Button oButton = new Button { Text = strText };
            oButton.SetBounds(nLeft, 40, 104, 28);
            oButton.Click += (sender, e) =>
            {
                if (!m_UVCExtension.bIsAnyDeviceExist())
                {
                    m_StatusLabel.Text = "No device";
                    return;
                }
                oAction();
                m_StatusLabel.Text = strText + " done";
            };
            Controls.Add(oButton);
        }
    }
}
