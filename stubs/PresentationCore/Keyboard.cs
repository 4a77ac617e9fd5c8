// Stand-in for WPF's System.Windows.Input.Keyboard, which Mono does not have.
// It keeps which keys are held down from the WM_KEYDOWN and WM_KEYUP messages
// that reach the program's Windows Forms message loop.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace System.Windows.Input
{
    public static class Keyboard
    {
        private const int WM_KEYDOWN = 0x100;
        private const int WM_KEYUP = 0x101;

        private static HashSet<Keys> m_down = new HashSet<Keys>();

        static Keyboard()
        {
            Application.AddMessageFilter(new KeyFilter());
        }

        public static bool IsKeyDown(Key key)
        {
            // A Key name absent from Windows Forms Keys throws here, unlike WPF's IsKeyDown.
            return m_down.Contains((Keys)Enum.Parse(typeof(Keys), key.ToString()));
        }

        private class KeyFilter : IMessageFilter
        {
            public bool PreFilterMessage(ref Message m)
            {
                Keys keyCode = (Keys)m.WParam.ToInt32() & Keys.KeyCode;
                if (m.Msg == WM_KEYDOWN)
                {
                    m_down.Add(keyCode);
                }
                else if (m.Msg == WM_KEYUP)
                {
                    m_down.Remove(keyCode);
                }
                return false;
            }
        }
    }
}
