// Stand-in for the WebView2 control and its browser runtime, which these machines lack: it loads
// http(s) pages with WebRequest, shows their text and links plainly, and evaluates scripts with Jint.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
namespace Microsoft.Web.WebView2.Core {
public class WebView2RuntimeNotFoundException : Exception { public WebView2RuntimeNotFoundException(string message,Exception inner):base(message,inner){} }
/// <summary>
/// These settings are only stored and have no effect in this stub, whereas WebView2 applies them to
/// the browser it hosts.
/// </summary>
public class CoreWebView2Settings { public bool AreDevToolsEnabled{get;set;} public bool IsStatusBarEnabled{get;set;} public bool AreDefaultContextMenusEnabled{get;set;} public bool AreHostObjectsAllowed{get;set;} }
public class CoreWebView2NavigationStartingEventArgs : EventArgs { public string Uri{get;internal set;} public bool IsUserInitiated{get;internal set;} public bool Cancel{get;set;} }
public class CoreWebView2NewWindowRequestedEventArgs : EventArgs { public string Uri{get;internal set;} public bool IsUserInitiated{get;internal set;} public bool Handled{get;set;} }
public enum CoreWebView2WebErrorStatus { Unknown, OperationCanceled }
public class CoreWebView2NavigationCompletedEventArgs : EventArgs { public bool IsSuccess{get;internal set;} public int HttpStatusCode{get;internal set;} public CoreWebView2WebErrorStatus WebErrorStatus{get;internal set;} }
public class CoreWebView2ProcessFailedEventArgs : EventArgs {}
// The runtime is missing when the script engine, Jint, can't be loaded beside the program.
public sealed class CoreWebView2Environment { public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder=null,string userDataFolder=null){ try{ LoadEngine(); }catch(Exception e) when(e is FileNotFoundException||e is FileLoadException){ throw new WebView2RuntimeNotFoundException("The script engine Jint is missing.",e); } Directory.CreateDirectory(userDataFolder); return Task.FromResult(new CoreWebView2Environment()); }
 [MethodImpl(MethodImplOptions.NoInlining)] private static void LoadEngine()=>new Jint.Engine().Dispose(); }
public sealed class CoreWebView2 {
 private readonly WinForms.WebView2 view; private readonly List<string> pages=new List<string>();
 internal CoreWebView2(WinForms.WebView2 control){view=control;}
 public CoreWebView2Settings Settings{get;}=new CoreWebView2Settings();
 public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting; public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested; public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted; public event EventHandler<CoreWebView2ProcessFailedEventArgs> ProcessFailed;
 internal bool CanGoBack=>pages.Count>1; internal void GoBack(){ if(CanGoBack)Go(pages[pages.Count-2],false,true); }
 public void Navigate(string uri)=>Go(uri,false,false);
 // A click is user-started; a target="_blank" link asks for a new window, which is never opened.
 internal void Click(string uri,bool blank){ if(blank)NewWindowRequested?.Invoke(this,new CoreWebView2NewWindowRequestedEventArgs{Uri=uri,IsUserInitiated=true}); else Go(uri,true,false); }
 /// <summary>
 /// Each call evaluates the script in a new Jint engine that has no page and keeps nothing from
 /// earlier calls, unlike WebView2, which runs the script in the loaded document; both give the
 /// result as JSON text.
 /// </summary>
 public Task<string> ExecuteScriptAsync(string javaScript){ using var engine=new Jint.Engine(); return Task.FromResult(new Jint.Native.Json.JsonSerializer(engine).Serialize(engine.Evaluate(javaScript)).ToString()); }
 // A cancelled navigation completes unsuccessfully as cancelled. Any HTTP answer succeeds with its status; no answer, or an
 // address that is not http(s), fails; anything else that goes wrong is the stand-in's crash.
 private async void Go(string uri,bool user,bool back){ var start=new CoreWebView2NavigationStartingEventArgs{Uri=uri,IsUserInitiated=user}; NavigationStarting?.Invoke(this,start); if(start.Cancel){NavigationCompleted?.Invoke(this,new CoreWebView2NavigationCompletedEventArgs{WebErrorStatus=CoreWebView2WebErrorStatus.OperationCanceled});return;}
  (bool ok,int status,string html) page; try{ page=await Task.Run(()=>Load(uri)); }catch(Exception){ ProcessFailed?.Invoke(this,new CoreWebView2ProcessFailedEventArgs()); return; }
  if(back)pages.RemoveAt(pages.Count-1); else pages.Add(uri); view.Display(uri,page.html); NavigationCompleted?.Invoke(this,new CoreWebView2NavigationCompletedEventArgs{IsSuccess=page.ok,HttpStatusCode=page.status}); }
 private static (bool,int,string) Load(string uri){ if(uri=="about:blank")return (true,0,""); var scheme=new Uri(uri).Scheme; if(scheme!=Uri.UriSchemeHttp&&scheme!=Uri.UriSchemeHttps)return (false,0,"");
  HttpWebResponse answer; try{ answer=(HttpWebResponse)WebRequest.Create(uri).GetResponse(); }catch(WebException e) when(e.Response==null){ return (false,0,""); }catch(WebException e){ answer=(HttpWebResponse)e.Response; }
  using(answer) using(var reader=new StreamReader(answer.GetResponseStream()))return (true,(int)answer.StatusCode,reader.ReadToEnd()); }}}
namespace Microsoft.Web.WebView2.WinForms {
using Microsoft.Web.WebView2.Core;
public class WebView2 : Control {
 private readonly FlowLayoutPanel page=new FlowLayoutPanel{Dock=DockStyle.Fill,FlowDirection=FlowDirection.TopDown,WrapContents=false,AutoScroll=true};
 public WebView2(){ Controls.Add(page); }
 public CoreWebView2 CoreWebView2{get;private set;}
 public bool CanGoBack=>CoreWebView2?.CanGoBack==true;
 public void GoBack()=>CoreWebView2?.GoBack();
 /// <summary>
 /// The environment argument is ignored in this stub, whereas WebView2 initializes the control with
 /// the given environment.
 /// </summary>
 public Task EnsureCoreWebView2Async(CoreWebView2Environment environment=null){ CoreWebView2??=new CoreWebView2(this); return Task.CompletedTask; }
 // Shows the page's address, its text, and each link resolved against the address.
 internal void Display(string address,string html){ while(page.Controls.Count>0)page.Controls[0].Dispose(); page.Controls.Add(new Label{Text=address,AutoSize=true,UseMnemonic=false});
  page.Controls.Add(new Label{Text=PlainText(html),AutoSize=true,UseMnemonic=false,MaximumSize=new Size(Width,0)});
  foreach(Match a in Regex.Matches(html,@"(?is)<a\b([^>]*)>(.*?)</a\s*>")){ var href=Regex.Match(a.Groups[1].Value,@"(?i)\bhref\s*=\s*[""']?([^""'\s>]+)"); Uri target; if(!href.Success||!Uri.TryCreate(new Uri(address),WebUtility.HtmlDecode(href.Groups[1].Value),out target))continue;
   bool blank=Regex.IsMatch(a.Groups[1].Value,@"(?i)\btarget\s*=\s*[""']?_blank"); var text=PlainText(a.Groups[2].Value); var link=new LinkLabel{Text=text==""?target.AbsoluteUri:text,AutoSize=true,UseMnemonic=false}; link.LinkClicked+=(_,__)=>CoreWebView2.Click(target.AbsoluteUri,blank); page.Controls.Add(link); }}
 private static string PlainText(string html)=>WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html,@"(?is)<(script|style)\b.*?</\1\s*>|<[^>]*>"," "),@"\s+"," ")).Trim(); }}
