/*
 * Helpers that let tests drive Windows Forms on the test thread: they read private fields by
 * reflection, walk control trees, answer message boxes, and pump messages while waiting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
namespace Zalvarex.Desktop.Tests;
internal static class Ui {
 private static System.Windows.Forms.Timer timer;
 // From now on answers each message box that comes up on this thread, and keeps what it said.
 internal static List<string> Answer(DialogResult answer){ var said=new List<string>(); timer?.Dispose(); timer=new System.Windows.Forms.Timer{Interval=50}; timer.Tick+=(_,__)=>{ foreach(var box in Application.OpenForms.Cast<Form>().Where(f=>f.GetType().Name=="MessageBoxForm").ToList()){ said.Add(string.Join("\n",box.GetType().GetFields(BindingFlags.NonPublic|BindingFlags.Instance).Select(f=>f.GetValue(box)))); box.DialogResult=answer; }}; timer.Start(); return said; }
 internal static T Field<T>(object owner,string name)=>(T)owner.GetType().GetField(name,BindingFlags.NonPublic|BindingFlags.Instance).GetValue(owner);
 /// <summary>
 /// Walks the tree depth first, listing each parent before its children.
 /// </summary>
 internal static IEnumerable<Control> All(Control parent)=>parent.Controls.Cast<Control>().SelectMany(c=>new[]{c}.Concat(All(c)));
 /// <summary>
 /// DoEvents lets timer ticks and awaited continuations run. After 20 seconds the final assert
 /// fails the test.
 /// </summary>
 internal static void Until(Func<bool> done){ for(var end=DateTime.Now.AddSeconds(20);!done()&&DateTime.Now<end;Thread.Sleep(10))Application.DoEvents(); Assert.True(done()); }
}
