// A plain stand-in for the licence server, which cannot be had here. It listens on 127.0.0.1 at the
// port given on its command line and answers every request with the fields of a licence-check
// reply that refuses the key. It always refuses: nothing makes it accept a key.
using System.Net;
using System.Text;

var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{int.Parse(args[0])}/");
listener.Start();
var reply = Encoding.UTF8.GetBytes("{\"first_name\":\"\",\"last_name\":\"\",\"date_purchased\":\"0001-01-01T00:00:00\","
    + "\"date_maintenance_expiry\":\"0001-01-01T00:00:00\",\"result\":\"error\",\"message\":\"The license key is not valid.\"}");
while (true)
{
    var context = listener.GetContext();
    context.Response.ContentType = "application/json";
    context.Response.OutputStream.Write(reply, 0, reply.Length);
    context.Response.Close();
}
