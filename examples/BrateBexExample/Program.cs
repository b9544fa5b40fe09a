// A short ASP.NET Core app using the library: UsHttpContext is registered at start, then two endpoints.
using System.Data;
using Us.Core.FrameWork.BrateBex;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddHttpContextAccessor();
var app = builder.Build();

// The library reads the current request through UsHttpContext, so it is handed the accessor once, at start.
UsHttpContext.Configure(app.Services.GetRequiredService<IHttpContextAccessor>());

// GET /hello?name=x : a query value read by the library, answered as its JSON result.
app.MapGet("/hello", () => Results.Text(UsJSONTools.UsReturnJSONV2(0, "hello " + UsURLTools.UsGetURLParaCore("name", "world")), "application/json"));

// GET /excel : a DataTable exported as a workbook and sent to this response as a download.
app.MapGet("/excel", () =>
{
    var dt = new DataTable();
    dt.Columns.Add("name");
    dt.Columns.Add("score");
    dt.Rows.Add("张三", "90.5");
    dt.Rows.Add("李四", "88");
    var set = new UsExcelSet
    {
        dt = dt,
        sTitle = "成绩表",
        sExcelTitleKey = "姓名,分数",
        sExcelValueKey = "name,score",
        sSavePath = "exports/scores.xlsx",
        sShowName = "scores.xlsx"
    };
    new UsExcel().UsExcelDataTable(ref set);
    return Results.Empty;
});

app.Run();
