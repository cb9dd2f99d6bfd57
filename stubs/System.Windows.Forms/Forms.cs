// Stand-in for the Windows Forms members that Game1 calls, over MonoGame's SDL2 game window.
using System.Runtime.InteropServices;

namespace System.Windows.Forms
{
    public enum FormBorderStyle { Fixed3D }

    public class Control
    {
        protected IntPtr handle;

        /// <summary>
        /// Always a new Form in this stub; Windows Forms returns null for unknown handles.
        /// </summary>
        public static Control FromHandle(IntPtr handle)
        {
            return new Form { handle = handle };
        }

        public Form FindForm()
        {
            return this as Form;
        }
    }

    public class Form : Control
    {
        // Fixed3D: a bordered window that cannot be resized.
        public FormBorderStyle FormBorderStyle
        {
            set
            {
                SDL.SDL_SetWindowBordered(handle, 1);
                SDL.SDL_SetWindowResizable(handle, 0);
            }
        }
    }

    public static class MessageBox
    {
        // Shows the text with an OK button and returns when it is closed.
        public static void Show(string text)
        {
            SDL.SDL_ShowSimpleMessageBox(0, "", text, IntPtr.Zero);
        }
    }

    static class SDL
    {
        const string Library = "libSDL2-2.0.so.0";

        [DllImport(Library)]
        public static extern void SDL_SetWindowBordered(IntPtr window, int bordered);

        [DllImport(Library)]
        public static extern void SDL_SetWindowResizable(IntPtr window, int resizable);

        [DllImport(Library)]
        public static extern int SDL_ShowSimpleMessageBox(uint flags, string title, string message, IntPtr window);
    }
}
