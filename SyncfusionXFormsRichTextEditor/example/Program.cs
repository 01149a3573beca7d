// Example of the rich-text editor library's public surface: the editor's page reports the formatting at
// the cursor as JSON; read into SfToolbarStatus it becomes what the toolbar shows (colours as hex, font
// names without quotes and spaces). An ImageSource keeps its size unset (-1) until one is given.
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using Syncfusion.XForms.RichTextEditor;

var editor = new SfRichTextEditor();
Console.WriteLine($"Editor: {editor.GetType().Name}");

string[] reports =
{
    "{\"bold\":true,\"italic\":true,\"underline\":false,\"fontcolor\":\"rgba(255, 0, 0, 0.5)\",\"backgroundcolor\":\"rgb(255, 255, 0)\"," +
    "\"fontname\":\"\\\"Times New Roman\\\", serif\",\"fontsize\":\"18px\",\"alignments\":\"justifycenter\",\"formats\":\"h2\",\"orderedlist\":true,\"createlink\":false}",
    "{\"bold\":false,\"italic\":false,\"underline\":true,\"fontcolor\":\"rgb(51, 51, 51)\",\"backgroundcolor\":\"transparent\"," +
    "\"fontname\":\"Arial\",\"fontsize\":\"14px\",\"alignments\":\"justifyleft\",\"formats\":\"p\",\"unorderedlist\":true,\"createlink\":true}",
};
var serializer = new DataContractJsonSerializer(typeof(SfToolbarStatus));
foreach (var report in reports)
{
    Console.WriteLine();
    Console.WriteLine("Page reports: " + report);
    var status = (SfToolbarStatus)serializer.ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(report)));
    Console.WriteLine($"  bold {OnOff(status.bold)}, italic {OnOff(status.italic)}, underline {OnOff(status.underline)}, " +
                      $"subscript {OnOff(status.subscript)}, superscript {OnOff(status.superscript)}");
    Console.WriteLine($"  font '{status.fontname}' {status.fontsize}, colour '{status.fontcolor}', background '{status.backgroundcolor}'");
    Console.WriteLine($"  alignment {status.alignments}, format {status.formats}, ordered list {OnOff(status.orderedlist)}, " +
                      $"bullet list {OnOff(status.unorderedlist)}, link {OnOff(status.createlink)}");
}

var image = new ImageSource { ImageStream = new MemoryStream(new byte[16]) };
Console.WriteLine();
Console.WriteLine($"Image source: {image.ImageStream.Length} bytes, width {image.Width}, height {image.Height}");
image.Width = 320;
image.Height = 200;
Console.WriteLine($"Image source sized: width {image.Width}, height {image.Height}");

static string OnOff(bool value) => value ? "on" : "off";
