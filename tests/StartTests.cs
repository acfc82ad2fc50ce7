/*
 * Starts the built program under mono as a separate process with XDG_DATA_HOME pointed at a fresh
 * temporary folder, and checks its exit code. Test parallelization is turned off for the whole
 * assembly, because the browse tests share static state and the last test here holds a named
 * mutex.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;
[assembly: CollectionBehavior(DisableTestParallelization=true)]
namespace Zalvarex.Desktop.Tests;
public class StartTests {
 private static readonly string folder=AppDomain.CurrentDomain.BaseDirectory;
 private static string Temp()=>Directory.CreateDirectory(Path.Combine(Path.GetTempPath(),Guid.NewGuid().ToString("N"))).FullName;
 // Starts the program as its users do, with LocalApplicationData at data.
 private static int Start(string flag,string data,string exe=null){ var start=new ProcessStartInfo("mono",$"\"{exe??Path.Combine(folder,"DorteVio.exe")}\" {flag}"){UseShellExecute=false}; start.EnvironmentVariables["XDG_DATA_HOME"]=data; using var run=Process.Start(start); run.WaitForExit(); return run.ExitCode; }
 [Fact] public void AddressCheckAcceptsThePortal()=>Assert.Equal(0,Start("--self-test",Temp()));
 [Fact] public void EngineCheckEvaluatesInItsOwnProfile(){ var data=Temp(); Assert.Equal(0,Start("--runtime-test",data)); Assert.True(Directory.Exists(Path.Combine(data,"Zalvarex","Book","RuntimeTest"))); }
 /// <summary>
 /// The copy lacks Jint.dll, so the engine check is expected to exit with code 6. A temporary file
 /// passed as the data folder cannot hold a profile directory, so that run is expected to exit with
 /// code 7.
 /// </summary>
 [Fact] public void EngineCheckReportsMissingRuntimeAndUnusableProfile(){ var copy=Temp(); foreach(var file in Directory.GetFiles(folder))if(!file.EndsWith("Jint.dll"))File.Copy(file,Path.Combine(copy,Path.GetFileName(file)));
  Assert.Equal(6,Start("--runtime-test",Temp(),Path.Combine(copy,"DorteVio.exe"))); Assert.Equal(7,Start("--runtime-test",Path.GetTempFileName())); }
 /// <summary>
 /// Holding the named mutex makes the entry point, invoked here in this process, act as a second
 /// start.
 /// </summary>
 [Fact] public void SecondStartOnlyShowsTheNotice(){ using var first=new Mutex(true,@"Local\Zalvarex-Book"); var said=Ui.Answer(DialogResult.OK);
  Assert.Equal(0,typeof(MainWindow).Assembly.EntryPoint.Invoke(null,new object[]{new string[0]})); Assert.Contains(said,s=>s.Contains("DorteVio is already open.")); }
}
