/*
 * Hosts one fixed HTTPS site in a single WebView2 window and confines browsing to that site's
 * origin. Main chooses a mode: "--self-test" only validates the configured URL, while the normal
 * and "--runtime-test" modes take a per-user named mutex and run MainWindow. Once the form is
 * shown, MainWindow creates the WebView2 environment and hooks navigation and new-window events so
 * only same-origin or matching blob URLs load inside. Any other link is offered to the shell, but
 * only when the user started it. In runtime-test mode the window loads about:blank, evaluates a
 * script and reports the outcome through Environment.ExitCode, which Main returns.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
namespace Zalvarex.Desktop;
/// <summary>
/// Once is static so Retry can close the mutex before Application.Restart starts a new instance
/// that will check for it.
/// </summary>
internal static class Program { internal static Mutex Once; [STAThread] private static int Main(string[] args){ Application.EnableVisualStyles(); Application.SetCompatibleTextRenderingDefault(false);
 bool self=Array.IndexOf(args,"--self-test")>=0; bool test=Array.IndexOf(args,"--runtime-test")>=0;
 // Runs before the mutex and window: exit 0 only when the URL is absolute, https and has no user
 // info, otherwise 2.
 if(self){ Uri u; return Uri.TryCreate(ProductInfo.Url,UriKind.Absolute,out u)&&u.Scheme=="https"&&u.UserInfo==""?0:2; }
 // The "-Test" suffix gives runtime tests their own mutex, so a test can run beside an open normal
 // instance.
 try{ bool created; using var once=Once=new Mutex(true,@"Local\Zalvarex-"+ProductInfo.Id+(test?"-Test":""),out created); if(!created){MessageBox.Show("DorteVio is already open. Please select it from the taskbar.",ProductInfo.Name);return 0;}
 // Runtime-test paths set Environment.ExitCode before closing, so returning it passes those codes
 // out of the process.
 Application.Run(new MainWindow(test)); return Environment.ExitCode; }catch(Exception ex){ if(test)return 3; MessageBox.Show("The application could not start. Please reopen it.\n\n"+ex.Message,ProductInfo.Name,MessageBoxButtons.OK,MessageBoxIcon.Error); return 1;}}}
internal sealed class MainWindow : Form {
 /// <summary>
 /// closing stops late WebView2 events from touching the form after FormClosing; timeout only
 /// affects runtime-test mode.
 /// </summary>
 private readonly WebView2 browser=new WebView2(); private readonly Label status=new Label(); private readonly Uri home=new Uri(ProductInfo.Url); private readonly Panel errorPanel=new Panel(); private readonly System.Windows.Forms.Timer timeout=new System.Windows.Forms.Timer(); private readonly bool runtimeTest; private bool closing;
 internal MainWindow(bool test){ runtimeTest=test; Text=ProductInfo.Name; Width=1380; Height=900; MinimumSize=new Size(900,620); StartPosition=FormStartPosition.CenterScreen; BackColor=Color.FromArgb(245,246,248);
 try{ Icon=Icon.ExtractAssociatedIcon(Application.ExecutablePath); }catch{}
 var bar=new FlowLayoutPanel{Dock=DockStyle.Top,Height=42,Padding=new Padding(8,5,8,4),BackColor=Color.FromArgb(18,24,34)}; var back=new Button{Text="Back",Width=64,Height=28,TabIndex=0}; var reload=new Button{Text="Reload",Width=72,Height=28,TabIndex=1}; var homeButton=new Button{Text="Home",Width=64,Height=28,TabIndex=2}; status.ForeColor=Color.White; status.AutoSize=true; status.Padding=new Padding(12,6,0,0); status.Text="Connecting securely...";
 back.Click+=(_,__)=>{ if(browser.CoreWebView2!=null&&browser.CanGoBack)browser.GoBack(); }; reload.Click+=(_,__)=>Retry(); homeButton.Click+=(_,__)=>{ if(browser.CoreWebView2!=null){errorPanel.Visible=false;browser.CoreWebView2.Navigate(home.AbsoluteUri);}};
 bar.Controls.AddRange(new Control[]{back,reload,homeButton,status}); browser.Dock=DockStyle.Fill; errorPanel.Dock=DockStyle.Fill; errorPanel.Visible=false; errorPanel.Padding=new Padding(60);
 var title=new Label{Dock=DockStyle.Top,Height=130,Font=new Font("Segoe UI",16),Text="Cannot connect to DorteVio.\nCheck your internet connection, then select Retry.\nYour sign-in session is kept on this computer."}; var retry=new Button{Dock=DockStyle.Top,Height=44,Text="Retry connection"}; retry.Click+=(_,__)=>Retry(); errorPanel.Controls.Add(retry); errorPanel.Controls.Add(title);
 // Docking runs from the last-added control, so the bar takes the top and both panels fill the
 // rest. The browser stays in front, which is why each error path calls BringToFront. In normal
 // mode a 45-second tick just stops the timer; in runtime-test mode it exits with code 4.
 Controls.Add(browser); Controls.Add(errorPanel); Controls.Add(bar); Shown+=async(_,__)=>await Initialize(); FormClosing+=(_,__)=>{closing=true;timeout.Stop();}; timeout.Interval=45000; timeout.Tick+=(_,__)=>{timeout.Stop(); if(runtimeTest){Environment.ExitCode=4;Close();}};
 }
 /// <summary>
 /// With no CoreWebView2, initialization failed, so the only way to retry is to restart the whole
 /// process.
 /// </summary>
 private void Retry(){ errorPanel.Visible=false; if(browser.CoreWebView2!=null)browser.CoreWebView2.Navigate(home.AbsoluteUri); else {Close();Program.Once.Dispose();Application.Restart();}}
 private bool SameOrigin(Uri target)=>target.Scheme=="https"&&target.Host.Equals(home.Host,StringComparison.OrdinalIgnoreCase)&&target.Port==home.Port;
 private void OpenExternal(string address){ Uri external; if(!Uri.TryCreate(address,UriKind.Absolute,out external))return; if(external.Scheme!="https"&&external.Scheme!="mailto"&&external.Scheme!="tel")return; if(MessageBox.Show("Open this link in your default application?\n\n"+external.GetLeftPart(UriPartial.Path),ProductInfo.Name,MessageBoxButtons.YesNo,MessageBoxIcon.Question)==DialogResult.Yes)Process.Start(new ProcessStartInfo(external.AbsoluteUri){UseShellExecute=true}); }
 /// <summary>
 /// The timer starts before environment creation, so a hang there also counts toward the test
 /// timeout. The separate RuntimeTest folder keeps the test profile apart from the stored sign-in
 /// session.
 /// </summary>
 private async Task Initialize(){ try{ timeout.Start(); string data=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"Zalvarex",ProductInfo.Id,runtimeTest?"RuntimeTest":"Browser"); var env=await CoreWebView2Environment.CreateAsync(userDataFolder:data); await browser.EnsureCoreWebView2Async(env); browser.CoreWebView2.Settings.AreDevToolsEnabled=false; browser.CoreWebView2.Settings.IsStatusBarEnabled=false; browser.CoreWebView2.Settings.AreDefaultContextMenusEnabled=true; browser.CoreWebView2.Settings.AreHostObjectsAllowed=false;
 browser.CoreWebView2.NavigationStarting+=(_,e)=>{ Uri target; if(!Uri.TryCreate(e.Uri,UriKind.Absolute,out target)){e.Cancel=true;return;} if(runtimeTest&&e.Uri=="about:blank")return; if(SameOrigin(target)||(target.Scheme=="blob"&&e.Uri.StartsWith("blob:"+home.GetLeftPart(UriPartial.Authority)+"/",StringComparison.OrdinalIgnoreCase)))return; e.Cancel=true; if(e.IsUserInitiated)OpenExternal(e.Uri); };
 // Handled is always set, so no popup window opens; allowed targets load in the existing view
 // instead.
 browser.CoreWebView2.NewWindowRequested+=(_,e)=>{ e.Handled=true; Uri target; if(Uri.TryCreate(e.Uri,UriKind.Absolute,out target)&&(SameOrigin(target)||(target.Scheme=="blob"&&e.Uri.StartsWith("blob:"+home.GetLeftPart(UriPartial.Authority)+"/",StringComparison.OrdinalIgnoreCase)))){browser.CoreWebView2.Navigate(target.AbsoluteUri);return;} if(e.IsUserInitiated)OpenExternal(e.Uri); };
 // HTTP status 400 or above counts as a failure even when IsSuccess is true. ExecuteScriptAsync
 // returns JSON, so the test passes only on exactly "2", otherwise code 5.
 browser.CoreWebView2.NavigationCompleted+=async(_,e)=>{ if(closing||e.WebErrorStatus==CoreWebView2WebErrorStatus.OperationCanceled)return; timeout.Stop(); if(runtimeTest){string result=e.IsSuccess?await browser.CoreWebView2.ExecuteScriptAsync("1 + 1"):"error";Environment.ExitCode=result=="2"?0:5;Close();return;} bool blocked=e.HttpStatusCode>=400; status.Text=e.IsSuccess&&!blocked?ProductInfo.Name+" | Online":"Connection unavailable | Retry"; errorPanel.Visible=!e.IsSuccess||blocked; if(errorPanel.Visible)errorPanel.BringToFront(); };
 // Only the error panel and status text change here; the user must reopen the app.
 browser.CoreWebView2.ProcessFailed+=(_,__)=>{ if(!closing){errorPanel.Visible=true;errorPanel.BringToFront();status.Text="Please close and reopen the app.";} };
 browser.CoreWebView2.Navigate(runtimeTest?"about:blank":home.AbsoluteUri); }
 catch(WebView2RuntimeNotFoundException){ if(runtimeTest){Environment.ExitCode=6;Close();return;} timeout.Stop(); if(MessageBox.Show("Microsoft Edge WebView2 Runtime is required. Open the official Microsoft download page to install it, then reopen this app?",ProductInfo.Name,MessageBoxButtons.YesNo,MessageBoxIcon.Information)==DialogResult.Yes)Process.Start(new ProcessStartInfo("https://developer.microsoft.com/microsoft-edge/webview2/"){UseShellExecute=true}); Close(); }
 catch(Exception){ timeout.Stop(); if(runtimeTest){Environment.ExitCode=7;Close();return;} status.Text="Unable to start. Close and reopen the app."; errorPanel.Visible=true; errorPanel.BringToFront(); }}}
/// <summary>
/// Id names both the mutex and the data folder, so changing it drops the saved session; Url must
/// pass the self-test checks.
/// </summary>
internal static class ProductInfo { internal const string Id="Book"; internal const string Name="DorteVio"; internal const string Url="https://reader-portal.example/"; }
