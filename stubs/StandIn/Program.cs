// StandIn: one program that plays every outside server the desktop program talks to over HTTP(S).
// It listens on the addresses given in --urls (setup.sh: https://127.0.0.1:443 with the test certificate
// and http://127.0.0.1:62554 for the invoice-issuer API of the "dev" installations). State lives in STANDIN_DATA.
var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
string dataFolder = Environment.GetEnvironmentVariable("STANDIN_DATA") ?? Path.Combine(AppContext.BaseDirectory, "data");
Directory.CreateDirectory(dataFolder);

ErpApi.Map(app, dataFolder);
UpdateServer.Map(app, dataFolder);
InvoiceIssuerApi.Map(app, dataFolder);
Sefaz.Map(app, dataFolder);
PaymentProvider.Map(app, dataFolder);

app.Run();
