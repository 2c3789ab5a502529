// Start menu entry: checks the install, then starts the app under the bundled
// pythonw.exe with the caller's arguments.

using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;

/// <summary>
/// Checks that the bundled Python runtime and package folder sit beside the executable, then runs a
/// model check. If the check exits nonzero, it runs the install in a visible console and waits for
/// it. It then starts the app under pythonw.exe with the launcher's arguments re-quoted, without
/// waiting, and returns 0. Missing files or any exception show a message box and return 1.
/// </summary>
internal static class Launcher
{
    [STAThread]
    private static int Main(string[] args)
    {
        var appDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');
        var python = Path.Combine(appDir, @"python\python.exe");
        var pythonw = Path.Combine(appDir, @"python\pythonw.exe");

        if (!File.Exists(pythonw) || !Directory.Exists(Path.Combine(appDir, "wireface")))
        {
            MessageBox.Show(
                "Some of Wireface's files are missing. Please install it again.",
                "Wireface", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return 1;
        }

        try
        {
            // Check the speech models first; if the check fails, install
            // them with a visible console.
            if (Run(python, "-m wireface.models --check", appDir, visible: false) != 0)
            {
                // The interpreter path is quoted because the install folder may contain spaces.
                var download = Quote(python) + " -m wireface.models --install";
                // With /s, cmd strips only the outermost quote pair, so the quoted interpreter
                // path inside survives. "|| pause" holds the console open when the install fails,
                // so its output can be read.
                Run("cmd.exe",
                    "/s /c \"title Wireface: downloading the speech models (once) & "
                    + download + " || pause\"",
                    appDir, visible: true);
            }

            var psi = new ProcessStartInfo(pythonw, "-m wireface " + Join(args))
            {
                WorkingDirectory = appDir,
                UseShellExecute = false,
            };
            Process.Start(psi);
            return 0;
        }
        catch (Exception e)
        {
            MessageBox.Show("Wireface couldn't start: " + e.Message,
                "Wireface", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return 1;
        }
    }

    private static int Run(string exe, string arguments, string cwd, bool visible)
    {
        var psi = new ProcessStartInfo(exe, arguments)
        {
            WorkingDirectory = cwd,
            UseShellExecute = visible,
            CreateNoWindow = !visible,
        };
        using (var p = Process.Start(psi))
        {
            p.WaitForExit();
            return p.ExitCode;
        }
    }

    private static string Join(string[] args)
    {
        var quoted = new string[args.Length];
        for (var i = 0; i < args.Length; i++)
            quoted[i] = Quote(args[i]);
        return string.Join(" ", quoted);
    }

    // Argv escaping per the MSVC rules: backslashes are literal except when
    // they precede a quote, where they must double.
    private static string Quote(string arg)
    {
        // Empty arguments are still quoted, so they stay as "" instead of vanishing. For example,
        // say "hi" becomes "say \"hi\"".
        if (arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
            return arg;
        var sb = new StringBuilder("\"");
        var slashes = 0;
        foreach (var c in arg)
        {
            if (c == '\\')
            {
                slashes++;
                continue;
            }
            sb.Append('\\', c == '"' ? slashes * 2 + 1 : slashes);
            slashes = 0;
            sb.Append(c);
        }
        // Trailing backslashes are doubled so the closing quote isn't escaped. For example, a b\
        // becomes "a b\\".
        sb.Append('\\', slashes * 2);
        return sb.Append('"').ToString();
    }
}
