/*
 * Starts the web app: it registers services, seeds data, adds middleware and routes, then runs.
 */
using LANBERO.Web;

var builder = WebApplication.CreateBuilder(args);
builder.RegisterWeb();

var app = builder.Build();
app.SeedDataBase(builder);
app.UseWeb();
app.UseWebAuth();
app.UseSwagger();
app.UseSwaggerUI();
app.MapControllers();
app.Run();
