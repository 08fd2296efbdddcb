using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using Application = UnityEngine.Application;
using Debug = UnityEngine.Debug;

/// <summary>
/// Starts a process, by default from the Install_Webcam folder under Application.dataPath.
/// </summary>
public static class RunBatchFile
{
    private static string workingDirectory = Application.dataPath;

    private const string DEFAULT_PATH = "<NO_PATH_SPECIFIED>";

    ///<summary>Run the batchfile with a specific path.</summary>
    ///<param name="command">The batchfile and the arguments it may be given</param>
    ///<param name="overrideDir">The directory the batchfile sits in. If the command is formatted correctly this is not neccessary.</param>
    ///<param name="doNotOpenShell">Do not open a command prompt and instead just execute the command and hide it</param>
    ///<returns>A string of any result in the console (No shell)</returns>
    ///<exception cref="FileNotFoundException"/>
    public static string Run(string command, string overrideDir = DEFAULT_PATH, bool doNotOpenShell = true)
    {
        Process process = new Process ();
		string directory = "";
		// Null and the placeholder default both mean the default folder.
		if (overrideDir == null || overrideDir.Equals(DEFAULT_PATH))
		{
			directory = System.IO.Path.Combine(workingDirectory, "Install_Webcam");

        }
		else
		{
			directory = overrideDir;
        }
		string arguments = "";
		if (doNotOpenShell)
		{
			// The arguments, if any, follow the file name after the first space.
			int split = command.IndexOf(' ');
			if (split >= 0 && !File.Exists(System.IO.Path.Combine(directory, command)))
			{
				arguments = command.Substring(split + 1);
				command = command.Substring(0, split);
			}
			// Without the shell the file name must be a full path, so it is resolved against the
			// directory.
			command = new DirectoryInfo(System.IO.Path.Combine(directory, command)).FullName;
		}
		process.StartInfo.Arguments = arguments;
		process.StartInfo.UseShellExecute = !doNotOpenShell;
		process.StartInfo.CreateNoWindow = false;
		process.StartInfo.FileName = command;
		process.StartInfo.WorkingDirectory =  new DirectoryInfo(directory).FullName;
        process.StartInfo.RedirectStandardOutput = doNotOpenShell;
        process.StartInfo.RedirectStandardError = doNotOpenShell;
        string output = null;
		string errorString = null;

		UnityEngine.Debug.Log("ShellExecute: "+process.StartInfo.UseShellExecute);
		UnityEngine.Debug.Log("Working Directory: " + process.StartInfo.WorkingDirectory);
		UnityEngine.Debug.Log("File: " + process.StartInfo.FileName);
        if (doNotOpenShell)
        {
            process.ErrorDataReceived += (sender, e) => { errorString  += e.Data; };
        }

        try
		{
			process.Start ();
            if (doNotOpenShell)
            {
                // stderr is read asynchronously while stdout is read to the end, so neither
                // stream's buffer can fill and stall the process.
                process.BeginErrorReadLine();
                output = process.StandardOutput.ReadToEnd ();
                process.WaitForExit ();
            }
        } catch(Exception ex) {
			UnityEngine.Debug.LogError ("Run error: " + ex.ToString ());
			// Any start failure, whatever its cause, is rethrown as FileNotFoundException after
			// logging.
			throw new FileNotFoundException ();
        }finally {
			// Empty streams, or the shell mode where nothing is captured, show up as "-" in the
			// result.
			output = (output == null) ? "-" : output;
			errorString = (errorString == null) ? "-" : errorString;
		}

		string finalString = "Output: " + output + " " + "\nErrors: " + errorString;

		UnityEngine.Debug.Log(finalString);
		return finalString;
    }
}
