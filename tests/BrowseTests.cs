/*
 * Runs the real MainWindow against pages served from this test process. WebRequest.RegisterPrefix
 * sends every request for an address starting with ProductInfo.Url to Create below, which keeps
 * the path and query but swaps the host for the local listener. The listener answers from Pages,
 * so a test sets its pages before opening the window. The tests then drive the window by clicking
 * controls and wait with Ui.Until until the status label and the shown page text match. Because
 * Pages and server are static and shared, these tests only work run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using Xunit;
namespace Zalvarex.Desktop.Tests;
// The portal's address is pointed at an HttpListener on this machine that answers from Pages.
public class BrowseTests : IWebRequestCreate {
 private static readonly Dictionary<string,(int status,string html)> Pages=new(); private static string server;
 /// <summary>
 /// Port 0 makes the TcpListener take a free port. It is stopped again right away so that the
 /// HttpListener can claim that port.
 /// </summary>
 static BrowseTests(){ var probe=new TcpListener(IPAddress.Loopback,0); probe.Start(); server="http://127.0.0.1:"+((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop(); var listener=new HttpListener(); listener.Prefixes.Add(server+"/"); listener.Start(); WebRequest.RegisterPrefix(ProductInfo.Url,new BrowseTests());
  // Pages is looked up on every request, so a test can change a page's status or body between
  // loads.
  new Thread(()=>{ while(true){ var call=listener.GetContext(); var page=Pages[call.Request.Url.AbsolutePath]; var body=Encoding.UTF8.GetBytes(page.html); call.Response.StatusCode=page.status; call.Response.Close(body,false); }}){IsBackground=true}.Start(); }
 /// <summary>
 /// server is read again on every request, so a test that reassigns it sends all later loads
 /// elsewhere.
 /// </summary>
 public WebRequest Create(Uri uri)=>WebRequest.Create(server+uri.PathAndQuery);
 /// <summary>
 /// The WindowsForms synchronization context makes the awaits in the browser's navigation resume on
 /// this thread, where Ui.Until pumps messages.
 /// </summary>
 private static MainWindow Open(){ SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext()); var window=new MainWindow(false); window.Show(); return window; }
 private static string Status(MainWindow window)=>Ui.Field<Label>(window,"status").Text;
 private static string Page(MainWindow window)=>string.Join("\n",Ui.All(Ui.Field<WebView2>(window,"browser")).Select(c=>c.Text));
 /// <summary>
 /// This takes the first control whose text matches exactly. A LinkLabel has no public click
 /// method, so its protected OnLinkClicked is invoked with its first link.
 /// </summary>
 private static void Click(MainWindow window,string text){ var control=Ui.All(window).First(c=>c.Text==text); if(control is LinkLabel link)typeof(LinkLabel).GetMethod("OnLinkClicked",BindingFlags.NonPublic|BindingFlags.Instance).Invoke(link,new object[]{new LinkLabelLinkClickedEventArgs(link.Links[0])}); else ((Button)control).PerformClick(); }
 [Fact] public void OnlineFollowsLinksAndGoesBack(){ Pages["/"]=(200,"<h1>Welcome, reader</h1><a href=\"shelf\">Shelf</a>"); Pages["/shelf"]=(200,"Your shelf"); using var window=Open();
  Ui.Until(()=>Status(window)=="DorteVio | Online"); Assert.False(Ui.Field<Panel>(window,"errorPanel").Visible); Click(window,"Shelf"); Ui.Until(()=>Page(window).Contains("Your shelf")); Click(window,"Back"); Ui.Until(()=>Page(window).Contains("Welcome, reader")); }
 /// <summary>
 /// A 404 is still an HTTP answer, so navigation completes with that status, yet the window is
 /// expected to show its error panel.
 /// </summary>
 [Fact] public void FailuresShowTheErrorPanelUntilRetrySucceeds(){ Pages["/"]=(404,"Not here"); var up=server; using var window=Open(); var panel=Ui.Field<Panel>(window,"errorPanel"); Func<bool> offline=()=>panel.Visible&&Status(window)=="Connection unavailable | Retry";
  // Port 1 gets no answer, so the retry fails without any HTTP status.
  Ui.Until(offline); server="http://127.0.0.1:1"; Click(window,"Retry connection"); Ui.Until(offline);
  server=up; Pages["/"]=(200,"Back again"); Click(window,"Retry connection"); Ui.Until(()=>!panel.Visible&&Status(window)=="DorteVio | Online"&&Page(window).Contains("Back again")); }
 [Fact] public void OnlyThePortalLoadsInside(){ Pages["/"]=(200,"<a href=\"/shelf\" target=\"_blank\">Popup</a> <a href=\"https://elsewhere.example/doc?id=7#top\">Elsewhere</a>"); Pages["/shelf"]=(200,"Your shelf"); using var window=Open(); var said=Ui.Answer(DialogResult.No);
  // The handler is added after the window's own handler, so it records the Cancel value the window
  // has already set.
  Ui.Until(()=>Status(window)=="DorteVio | Online"); var core=Ui.Field<WebView2>(window,"browser").CoreWebView2; var cancelled=new List<bool>(); core.NavigationStarting+=(_,e)=>cancelled.Add(e.Cancel);
  // The three addresses differ from the portal in host, scheme and port, and each must be
  // cancelled without a message box.
  foreach(var away in new[]{"https://elsewhere.example/","http://reader-portal.example/","https://reader-portal.example:8443/"})core.Navigate(away); Assert.Equal(new[]{true,true,true},cancelled); Assert.Empty(said);
  // A clicked outside link is refused in a message box answered No. The box shows the address
  // without its query, and the page stays as it was.
  Click(window,"Elsewhere"); Assert.Contains("https://elsewhere.example/doc",Assert.Single(said)); Assert.DoesNotContain("id=7",said[0]); Assert.Contains("Elsewhere",Page(window)); Assert.False(Ui.Field<Panel>(window,"errorPanel").Visible);
  // The target="_blank" link raises a new-window request, yet the page is expected to load in the
  // same view.
  Click(window,"Popup"); Ui.Until(()=>Page(window).Contains("Your shelf")); }
}
