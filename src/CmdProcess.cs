/*
 * Runs the system ping command against a given target and returns its captured output as a string.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public class CmdProcess : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

    }

    /// <summary>
    /// Yielding a string makes Unity wait one frame; the ping itself runs synchronously before that
    /// yield.
    /// </summary>
    IEnumerator Test()
    {
        yield return PingProc("10.184.137.102");
    }

    /// <summary>
    /// Blocks until ping exits, then reads standard output and standard error and returns the
    /// output. If anything throws, it returns "error", or the captured stderr text if the failure
    /// came after that was read.
    /// </summary>
    public static string PingProc(string target_IP)
    {
        string output = "";
        string error_string = "error";

        try
        {
            Process proc = new Process();

            proc = Process.Start(new ProcessStartInfo("ping", target_IP)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                StandardOutputEncoding = System.Text.Encoding.UTF8,
                RedirectStandardError = true,
                StandardErrorEncoding = System.Text.Encoding.UTF8,
            });

            proc.WaitForExit();

            output = proc.StandardOutput.ReadToEnd();
            error_string = proc.StandardError.ReadToEnd();
            int status = proc.ExitCode;
            proc.Close();

            return output;
        }
        catch
        {
            return error_string;
        }

    }
}
