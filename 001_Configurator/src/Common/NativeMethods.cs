/*
 * Wraps Win32 calls for two jobs: greying out or restoring the last item of a WPF window's system
 * menu, and printing usage text to the console that started the process. The menu helpers turn the
 * window into a handle through WindowInteropHelper, fetch its system menu and change the last item
 * by position. The help routine attaches to the parent console, reads the screen buffer to find
 * the prompt row, blanks that prompt, moves the cursor and writes the usage text followed by a new
 * prompt.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.IO;
using Configurator.Common;
using Configurator.Core;

namespace Configurator.Common
{
   public class NativeMethods
    {
       /// <summary>
       /// With MF_BYPOSITION the position argument is a zero-based index, not a command ID.
       /// </summary>
       const int MF_BYPOSITION = 0x00000400;
       const int MF_ENABLED = 0x00000000;
       const int MF_GRAYED = 0x00000001;
       const int MF_DISABLED = 0x00000002;

       [DllImport("User32")]
       private static extern int EnableMenuItem(IntPtr hMenu, int nPosition, int uEnable);

       [DllImport("User32")]
       private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

       [DllImport("User32")]
       private static extern int GetMenuItemCount(IntPtr hWnd);

       [DllImport("User32")]
       private static extern bool DrawMenuBar(IntPtr hWnd);

       [DllImport("kernel32.dll", SetLastError = true)]
       internal static extern IntPtr GetStdHandle(int nStdHandle);

       [DllImport("kernel32", SetLastError = true)]
       static extern bool AttachConsole(int dwProcessId);

       /// <summary>
       /// The field order and short widths match the Win32 CONSOLE_SCREEN_BUFFER_INFO layout and
       /// must stay this way for marshaling.
       /// </summary>
       private struct CONSOLE_SCREEN_BUFFER_INFO {
         public COORD dwSize;
         public COORD dwCursorPosition;
         public short wAttributes;
         public SMALL_RECT srWindow;
         public COORD dwMaximumWindowSize;
       }

       private struct COORD {
          public short X;
          public short Y;
       }

       private struct SMALL_RECT {
          public short Left;
          public short Top;
          public short Right;
          public short Bottom;
       }

       [DllImport("kernel32.dll", SetLastError = true)]
       static extern bool GetConsoleScreenBufferInfo( 
         IntPtr hConsoleOutput, 
         out CONSOLE_SCREEN_BUFFER_INFO lpConsoleScreenBufferInfo ); 

       /// <summary>
       /// Writes the character nLength times from dwWriteCoord, continuing onto the following rows
       /// when a row ends.
       /// </summary>
       [DllImport("kernel32.dll", SetLastError=true)]
       static extern int FillConsoleOutputCharacter(
          IntPtr hConsoleOutput,
          byte cCharacter,
          int nLength,
          COORD dwWriteCoord,
          out int lpNumberOfCharsWritten );

       [DllImport("kernel32")]
       static extern IntPtr SetConsoleCursorPosition(IntPtr hWnd, COORD dwCursorPosition);

       /// <summary>
       /// Disables the last system menu item, which on a standard window menu is Close, and redraws
       /// the frame. WindowInteropHelper.Handle is zero until the window has a native handle, so
       /// call this after the window has been created.
       /// </summary>
       public static void DisableX(Window thing)
       {
                IntPtr hMenu = GetSystemMenu(new WindowInteropHelper(thing).Handle, false);
                int nCount = GetMenuItemCount(hMenu);
                // The combined flags are 0x400 | 0x1 | 0x2 = 0x403: by position, greyed and
                // disabled.
                EnableMenuItem(hMenu, nCount - 1, (MF_BYPOSITION | MF_GRAYED | MF_DISABLED));
                 DrawMenuBar(new WindowInteropHelper(thing).Handle);
       }

       public static void EnableX(Window thing)
       {
         // Passing true asks Windows to restore the default system menu, in which Close is
         // enabled.
         IntPtr hMenu = GetSystemMenu(new WindowInteropHelper(thing).Handle, true);
         int nCount = GetMenuItemCount(hMenu);
         // Only the by-position bit is set, which is the same as MF_ENABLED (0) plus
         // MF_BYPOSITION.
         EnableMenuItem(hMenu, nCount - 1, MF_BYPOSITION);
         DrawMenuBar(new WindowInteropHelper(thing).Handle);
       }
       /// <summary>
       /// Overwrites the prompt the shell printed before the program started, then writes the usage
       /// text and a new prompt.
       /// </summary>
       public static void ProcessCommandHelp()
       {
           
           // Ok let's write out the command line help.

           int chars2write = 0;
           // -1 is ATTACH_PARENT_PROCESS, which attaches to the console of the launching process
           // so Console.Write reaches it.
           AttachConsole(-1);
           // -11 is STD_OUTPUT_HANDLE, the standard output handle.
           IntPtr hConsole = GetStdHandle( -11 ); 

           // The shell prompt is this directory followed by '>', so its length tells how much text
           // to blank.
           string cwd = Directory.GetCurrentDirectory();

           CONSOLE_SCREEN_BUFFER_INFO screenInfo;
           GetConsoleScreenBufferInfo( hConsole, out screenInfo );

           // A prompt longer than the window width wraps. For example, with a path of 200
           // characters and Right at 79, the loop runs twice (200 to 121, then 121 to 42), moving
           // the fill start two rows up. The Right > 0 test stops the loop from running forever
           // when the width reads as zero.
           int fillLen = cwd.Length;
           COORD fillCoord = new COORD();
           fillCoord.Y = screenInfo.dwCursorPosition.Y;

           while (screenInfo.srWindow.Right > 0 && fillLen > screenInfo.srWindow.Right)
           {
               fillCoord.Y--;
               fillLen -= screenInfo.srWindow.Right;
           }

           fillCoord.X = 0;
           // 32 is the space character. cwd.Length + 1 also covers the '>' after the path.
           FillConsoleOutputCharacter( hConsole, 32, cwd.Length + 1, fillCoord, out chars2write ); 

           fillCoord.X = 0;
           // The cursor goes one row above the blanked prompt, and the message opens with a
           // newline, so the output begins on the blanked row.
           fillCoord.Y--;
           SetConsoleCursorPosition(hConsole,  fillCoord );

           string message = "\nConfigurator will configure products in UI and silent mode\n";
           message += "\nConfigurator [command][/loadfile=FileName][/InstallAction=install]";
           message += "\n";
           message += "\nCommand - /silent=[true | false]";
           message += "\n          /action=[add | remove]";
           message += "\n          /response=ResponseFile";
           message += "\n          /feature=ProdName:FeatName[,ProdName1:FeatName1]...";
           message += "\n          [/upgrade=[true | false]]";
           message += "\n";
           message += "\n";

           message += "\n  /loadFile=filename     Specifies to read command arguments from file";
           message += "\n  /InstallAction=install Specifies to perform the given Install action";
           message += "\n  /silent=true           Specifies to configure silently";
           message += "\n  /silent=false          Specifies to configure with UI";
           message += "\n  /action=add            Specifies to add a given feature";
           message += "\n  /action=remove         Specifies to remove a given feature";
           message += "\n  /response=File         Specifies to Response File";
           message += "\n  /upgrade=true          Specifies to configure for an upgrade";
           message += "\n  /upgrade=false         Specifies to configure for non upgrade";
           message += "\n  /feature               Specifies to configure for a feature";
           message += "\n  ProdName:FeatName      Specifies Product name and Feature name";
           message += "\n";
           message += "\nExample:";
           message += "\nConfigurator /silent=false /action=add /feature=WIS:Feat1,WIS:Feat2";
           message += "\nConfigurator /silent=true /action=add /feature=WIS:Feat1,WIS:Feat2  /response=Response.txt";
           message += "\n";
           message += "\n";

           // The trailing directory and '>' rebuild the prompt that was blanked above.
           Console.Write(message);
           Console.Write(Directory.GetCurrentDirectory() + ">");
           


       }
    }
}
