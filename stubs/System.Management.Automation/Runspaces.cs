// Stand-in for the Windows PowerShell 5 hosting API System.Management.Automation (not served
// for net48): Pipeline.Invoke runs the pipeline's command with PowerShell 7 (pwsh, from PATH
// or ~/.dotnet/tools). The command's parameters go over as JSON (Newtonsoft.Json); the script
// gets each one as the object ConvertFrom-Json makes of it, with the same property names.
// Each object the script outputs comes back as JSON (ConvertTo-Json -Compress) and is
// returned as a PSObject: a JSON object becomes a Hashtable (values: strings and numbers,
// nested objects as their JSON text), anything else its plain value. Without pwsh, or when
// the script fails, Invoke throws. Only the members the code calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace System.Management.Automation
{
	/// <summary>One object a script wrote to its output.</summary>
	public class PSObject
	{
		public PSObject(object obj)
		{
			BaseObject = obj;
		}

		public object BaseObject { get; private set; }

		public override string ToString()
		{
			return BaseObject == null ? "" : BaseObject.ToString();
		}
	}
}

namespace System.Management.Automation.Runspaces
{
	public class RunspaceConfiguration
	{
		public static RunspaceConfiguration Create()
		{
			return new RunspaceConfiguration();
		}
	}

	public static class RunspaceFactory
	{
		public static Runspace CreateRunspace(RunspaceConfiguration runspaceConfiguration)
		{
			return new Runspace(runspaceConfiguration);
		}
	}

	/// <summary>Where pipelines run; each Invoke starts its own pwsh process.</summary>
	public class Runspace : IDisposable
	{
		internal Runspace(RunspaceConfiguration configuration)
		{
			RunspaceConfiguration = configuration;
		}

		public RunspaceConfiguration RunspaceConfiguration { get; private set; }

		internal bool IsOpen { get; private set; }

		public void Open()
		{
			IsOpen = true;
		}

		public void Close()
		{
			IsOpen = false;
		}

		public Pipeline CreatePipeline()
		{
			return new Pipeline(this);
		}

		public void Dispose()
		{
			Close();
		}
	}

	public class CommandParameter
	{
		public CommandParameter(string name, object value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; private set; }

		public object Value { get; private set; }
	}

	public class CommandParameterCollection : Collection<CommandParameter>
	{
	}

	/// <summary>A command: a script file's path or a command name.</summary>
	public class Command
	{
		public Command(string command)
		{
			CommandText = command;
			Parameters = new CommandParameterCollection();
		}

		public string CommandText { get; private set; }

		public CommandParameterCollection Parameters { get; private set; }
	}

	public class CommandCollection : Collection<Command>
	{
	}

	public class Pipeline
	{
		// Reads the parameters, runs the command with them, and writes each output object as one
		// line of JSON to the output file (the console also carries Write-Host text); a
		// terminating error goes to stderr with exit code 1.
		private const string Wrapper =
			"param([string]$CommandPath, [string]$ParametersPath, [string]$OutputPath)\n" +
			"$arguments = @{}\n" +
			"$json = Get-Content -Raw -Encoding UTF8 -LiteralPath $ParametersPath | ConvertFrom-Json\n" +
			"if ($null -ne $json) { foreach ($p in $json.PSObject.Properties) { $arguments[$p.Name] = $p.Value } }\n" +
			"try {\n" +
			"  $lines = @(& $CommandPath @arguments | ForEach-Object { ConvertTo-Json -InputObject $_ -Compress -Depth 10 })\n" +
			"  [System.IO.File]::WriteAllLines($OutputPath, [string[]]$lines, [System.Text.UTF8Encoding]::new($false))\n" +
			"} catch {\n" +
			"  [Console]::Error.WriteLine($_.ToString())\n" +
			"  exit 1\n" +
			"}\n";

		private readonly Runspace _runspace;

		internal Pipeline(Runspace runspace)
		{
			_runspace = runspace;
			Commands = new CommandCollection();
		}

		public CommandCollection Commands { get; private set; }

		/// <summary>Runs the command with pwsh and returns what it outputs.</summary>
		public Collection<PSObject> Invoke()
		{
			if (!_runspace.IsOpen)
				throw new InvalidOperationException("The runspace is not open.");
			if (Commands.Count != 1)
				throw new NotSupportedException("This stand-in runs a pipeline of exactly one command.");
			string pwsh = FindPwsh();
			if (pwsh == null)
				throw new InvalidOperationException("PowerShell (pwsh) was not found on PATH or in ~/.dotnet/tools.");

			Command command = Commands[0];
			Dictionary<string, object> arguments = new Dictionary<string, object>();
			foreach (CommandParameter parameter in command.Parameters)
				arguments[parameter.Name] = parameter.Value;

			string folder = Path.Combine(Path.GetTempPath(), "psstandin-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				string wrapperPath = Path.Combine(folder, "run.ps1");
				string parametersPath = Path.Combine(folder, "parameters.json");
				string outputPath = Path.Combine(folder, "output.json");
				File.WriteAllText(wrapperPath, Wrapper, new UTF8Encoding(false));
				File.WriteAllText(parametersPath, JsonConvert.SerializeObject(arguments), new UTF8Encoding(false));
				string commandPath = File.Exists(command.CommandText) ? Path.GetFullPath(command.CommandText) : command.CommandText;
				// pwsh does not map Windows separators the way Mono's IO does.
				if (Path.DirectorySeparatorChar == '/')
					commandPath = commandPath.Replace('\\', '/');

				ProcessStartInfo start = new ProcessStartInfo(pwsh)
				{
					Arguments = "-NoLogo -NoProfile -NonInteractive -ExecutionPolicy Bypass -File " + Quote(wrapperPath) + " -CommandPath " + Quote(commandPath) + " -ParametersPath " + Quote(parametersPath) + " -OutputPath " + Quote(outputPath),
					UseShellExecute = false,
					RedirectStandardOutput = true,
					RedirectStandardError = true,
					StandardErrorEncoding = Encoding.UTF8,
					CreateNoWindow = true
				};
				string error;
				int exitCode;
				using (Process process = Process.Start(start))
				{
					System.Threading.Tasks.Task<string> errorTask = process.StandardError.ReadToEndAsync();
					process.StandardOutput.ReadToEnd();
					process.WaitForExit();
					error = errorTask.Result;
					exitCode = process.ExitCode;
				}
				if (exitCode != 0 || !File.Exists(outputPath))
					throw new InvalidOperationException("The script " + command.CommandText + " failed (exit code " + exitCode + "): " + error.Trim());

				Collection<PSObject> results = new Collection<PSObject>();
				foreach (string line in File.ReadAllLines(outputPath, Encoding.UTF8))
				{
					string json = line.Trim();
					if (json.Length > 0)
						results.Add(new PSObject(ToObject(JToken.Parse(json))));
				}
				return results;
			}
			finally
			{
				try
				{
					Directory.Delete(folder, true);
				}
				catch (IOException)
				{
				}
			}
		}

		private static object ToObject(JToken token)
		{
			JObject obj = token as JObject;
			if (obj != null)
			{
				Hashtable table = new Hashtable();
				foreach (JProperty property in obj.Properties())
					table[property.Name] = Plain(property.Value);
				return table;
			}
			return Plain(token);
		}

		private static object Plain(JToken token)
		{
			JValue value = token as JValue;
			if (value != null)
				return value.Value;
			return token.ToString(Formatting.None);
		}

		private static string FindPwsh()
		{
			List<string> candidates = new List<string>();
			string path = Environment.GetEnvironmentVariable("PATH") ?? "";
			foreach (string dir in path.Split(Path.PathSeparator).Where(d => d.Length > 0))
			{
				candidates.Add(Path.Combine(dir, "pwsh"));
				candidates.Add(Path.Combine(dir, "pwsh.exe"));
			}
			string home = Environment.GetEnvironmentVariable("HOME");
			if (string.IsNullOrEmpty(home))
				home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
			if (!string.IsNullOrEmpty(home))
				candidates.Add(Path.Combine(home, ".dotnet", "tools", "pwsh"));
			return candidates.FirstOrDefault(File.Exists);
		}

		private static string Quote(string argument)
		{
			return "\"" + argument.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
		}
	}
}
