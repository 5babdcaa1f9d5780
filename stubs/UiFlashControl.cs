// Stand-in for the outside WelneTro.FlashControl assembly (UiFlashControl, a WPF host of the
// Shockwave Flash ActiveX player), linked into 022 LanraBex.Windows only for the help FlashPlayer.
// Only the members FlashPlayer calls. There is no Flash renderer here: LoadFile refuses the file
// (NotSupportedException), and FlashPlayer then shows it in its WebBrowser as it does for any file
// the player cannot load; play, pause and seek have nothing loaded to act on.
using System;
using System.Windows.Controls;

namespace WelneTro.FlashControl
{
    public class UiFlashControl : ContentControl
    {
        public delegate void ProgressChanges(object obj, int percentDone);

        /// <summary>
        /// Playing progress in percent (0..100); never raised without a renderer.
        /// </summary>
        public event ProgressChanges PlayOnProgressChanged;

        public bool LoadFile(string filePath)
        {
            throw new NotSupportedException("No Flash player is available to load " + filePath);
        }

        public void PlayFlash()
        {
        }

        public void PauseFlash()
        {
        }

        public void SetFrame(double position)
        {
        }
    }
}
