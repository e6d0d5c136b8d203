/*
 * Runs an external Python interpreter on a script and returns the script's standard error and
 * standard output as two text outputs. SolveInstance collects the interpreter path, script path
 * and argument string. run_cmd starts the process and blocks until both streams have been read to
 * their end.
 */
using Grasshopper.Kernel;
using System;
using System.Diagnostics;
using System.IO;
using System.Timers;

namespace Prisarix.Grasshopper
{
    public class RunPythonComponent : GH_BeautifulComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        public RunPythonComponent() : base("Run Python", "Run Python", "Run Python", PrisarixDefault.Category, PrisarixDefault.SubCateogryUtilities) { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("python.exe", "python.exe", "python.exe", GH_ParamAccess.item);
            pManager.AddTextParameter("py", "py", "py", GH_ParamAccess.item);
            pManager.AddTextParameter("args", "args", "args", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("error", "error", "error", GH_ParamAccess.item);
            pManager.AddTextParameter("output", "output", "output", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string pathexe = string.Empty;
            string pathpy = string.Empty;
            string args = string.Empty;
            DA.GetData(0, ref pathexe);
            DA.GetData(1, ref pathpy);
            // The GetData results are not checked, so any unset input stays an empty string.
            DA.GetData(2, ref args);
            string err = string.Empty;
            string output = string.Empty;
            run_cmd(pathexe, pathpy, args, ref err, ref output);

            DA.SetData(0, err);
            DA.SetData(1, output);
        }

        private void run_cmd(string pythonExe, string scriptPath, string args, ref string error, ref string output)
        {
            ProcessStartInfo start = new ProcessStartInfo();
            start.FileName = pythonExe; // exe path
            // The script path is quoted so spaces in it survive, while args is appended as
            // written. For example, script "my dir\run.py" with args -n 3 gives "my dir\run.py" -n
            // 3.
            start.Arguments = '"' + scriptPath + "\" " + args;
            // Setting the working directory to the script's folder makes relative paths inside the
            // script resolve there.
            start.WorkingDirectory = Path.GetDirectoryName(scriptPath);
            // Removing these variables from the inherited environment keeps the host process's
            // Python settings from reaching the chosen interpreter.
            start.EnvironmentVariables.Remove("PYTHONHOME");
            start.EnvironmentVariables.Remove("PYTHONPATH");
            // Redirecting the streams requires UseShellExecute to be false, and no console window
            // is shown.
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            start.CreateNoWindow = true;

            using (var process = Process.Start(start))
            {
                // Starting the stdout read before blocking on stderr keeps a full output pipe from
                // stalling the child process while stderr is drained.
                var outputTask = process.StandardOutput.ReadToEndAsync();
                using (StreamReader reader = process.StandardError)
                {
                    // ReadToEnd returns only when the stream closes. stdout is read in the
                    // background while stderr is read here.
                    string result = reader.ReadToEnd();
                    error = result;
                }
                using (StreamReader stream = process.StandardOutput)
                {
                    // Result waits for the background stdout read to finish before the reader is
                    // disposed.
                    string result = outputTask.Result;
                    output = result;
                }
            }
        }

        protected override System.Drawing.Bitmap Icon => Resources.prisarix2_icon_RunPythonComponent;
        public override Guid ComponentGuid => new Guid("1a42ea1b-c137-4f11-abf6-f9514d7b0a61");

    }
}
