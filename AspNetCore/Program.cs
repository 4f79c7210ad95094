/*
 * Builds and runs the MVC host: Razor views are also looked up under /Mvc/Views, and Data
 * Protection keys are kept in MongoDB, tied to the app and instance ids read from configuration.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Mitatec.SessionStore.Mongo;

namespace BRADEMEX
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            // {1} is the controller name and {0} the view name, so Index of HomeController also
            // resolves to /Mvc/Views/Home/Index.cshtml.
            builder.Services.AddControllersWithViews().AddRazorOptions(options => options.ViewLocationFormats.Add("/Mvc/Views/{1}/{0}.cshtml"));
            builder.Services.AddDataProtection().PersistKeysToMongo(builder.Configuration.GetConnectionString("Mongo"), Constants.DatabaseName,
                Constants.KeyValuesCollectionName, builder.Configuration.GetValue<System.Guid>("DataProtection:AppId"),
                builder.Configuration.GetValue<System.Guid>("DataProtection:InstanceId"));
            var app = builder.Build();
            app.MapDefaultControllerRoute();
            app.Run();
        }
    }
}

// Imported by the compiled _ViewStart; the views use no model from it.
namespace BRADEMEX.Models
{
}
