/*
 * Sets the default layout for MVC views under /Mvc/Views. The view engine runs this start page
 * before each view there, and ExecuteAsync's only effect is to assign Layout, so those views
 * render inside the shared _Layout page unless they set their own. The assembly attribute
 * registers the class under its page path so the runtime can locate it.
 */
#pragma checksum "/Mvc/Views/_ViewStart.cshtml" "{ff1816ec-aa5e-4d10-87f7-6f4963833460}" "ad2f3fec1af6f681750bcfe17416f0f0a668fb66"
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCore.Mvc_Views__ViewStart), @"mvc.1.0.view", @"/Mvc/Views/_ViewStart.cshtml")]
#pragma warning disable 1591

namespace AspNetCore
{
    #line hidden
    using TModel = System.Object;
    using System;
    using System.Dynamic;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.Razor;
#line 1 "/Mvc/Views/_ViewImports.cshtml"
using BRADEMEX.Models;

#line default
#line hidden
    /// <summary>
    /// These attributes record SHA1 hashes of this start page and of the imports file whose using
    /// directive it takes in.
    /// </summary>
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"ad2f3fec1af6f681750bcfe17416f0f0a668fb66", @"/Mvc/Views/_ViewStart.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"7210f634b8e0dc24014b806a9c28e9116b968f05", @"/Mvc/Views/_ViewImports.cshtml")]
    public class Mvc_Views__ViewStart : Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        public override async Task ExecuteAsync()
        {
#line 2 "/Mvc/Views/_ViewStart.cshtml"
     // The path is resolved from the application root because of "~/". If no layout exists there,
     // rendering a view throws.
     Layout = "~/Mvc/Views/Shared/_Layout.cshtml";

#line default
#line hidden
        }
        /// <summary>
        /// Members marked RazorInject are filled from dependency injection when the page is
        /// activated, before ExecuteAsync runs. Their private setters stop page code from replacing
        /// them.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
