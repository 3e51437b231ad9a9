var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
app.Run();
public partial class Program { }
