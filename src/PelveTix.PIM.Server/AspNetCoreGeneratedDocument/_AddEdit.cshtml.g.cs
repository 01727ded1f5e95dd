#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Areas_PIM_Views_Product__AddEdit), @"mvc.1.0.view", @"/Areas/PIM/Views/Product/_AddEdit.cshtml")]

namespace AspNetCoreGeneratedDocument
{
    #line hidden
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::PelveTix.PIM.Server.Code.Helpers;
    #nullable restore
#line 3 "/Areas/PIM/Views/Product/_AddEdit.cshtml"
using PelveTix.PIM.Core.Data;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "/Areas/PIM/Views/Product/_AddEdit.cshtml"
using PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Product;

#line default
#line hidden
#nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"8fb7340931626c9ef7797ed4766f651af6e29f53f4a06865b16f98a204314b7c", @"/Areas/PIM/Views/Product/_AddEdit.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Areas/PIM/Views/Product/_AddEdit.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Areas_PIM_Views_Product__AddEdit : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<ProductAddOrEditViewModel>
    #nullable disable
    {
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("src", new global::Microsoft.AspNetCore.Html.HtmlString("~/base/js/vendor/inspinia/plugins/validate/jquery.validate.min.js"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private string __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        private global::Microsoft.AspNetCore.Mvc.Razor.TagHelpers.UrlResolutionTagHelper __Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper;
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            WriteLiteral("\r\n");
#nullable restore
#line 7 "/Areas/PIM/Views/Product/_AddEdit.cshtml"
Write(Html.HiddenFor(x => x.ProductId, new { id = "productId"}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 8 "/Areas/PIM/Views/Product/_AddEdit.cshtml"
Write(Html.HiddenFor(x => x.DataEntrySource));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 9 "/Areas/PIM/Views/Product/_AddEdit.cshtml"
Write(Html.HiddenFor(x => x.CustomFieldEntityId));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 10 "/Areas/PIM/Views/Product/_AddEdit.cshtml"
Write(Html.HiddenFor(x => x.ModifiedUtcDate, new { id = "modifiedUtcDate" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line 12 "/Areas/PIM/Views/Product/_AddEdit.cshtml"
  string link = "";
    if (!string.IsNullOrEmpty(Model.ReturnUrl) && Url.IsLocalUrl(Model.ReturnUrl)) {
        link = Model.ReturnUrl;
    } else if(Model.IsEditMode) {
        link = Url.Action("Overview", "Product", new { id = Model.ProductId });
    } else {
        link = Url.Action("List", "Product");
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n<style>\r\n    .select2-selection__clear {\r\n        font-size: large !important;\r\n        display: flex;\r\n        align-items: center;\r\n    }\r\n    \r\n    .required::after {\r\n        content: \"*\";\r\n        color: red;\r\n        margin-left: 5px;\r\n    }\r\n</style>\r\n\r\n<div class=\"col-sm-12 col-lg-8\">\r\n\r\n");
#nullable restore
#line 32 "/Areas/PIM/Views/Product/_AddEdit.cshtml"
      if(Model.Errors.Any()){

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div class=\"ibox\">\r\n            <div class=\"ibox-content\">\r\n");
#nullable restore
#line 35 "/Areas/PIM/Views/Product/_AddEdit.cshtml"
                 foreach (var error in Model.Errors)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <div class=\"text-danger\">");
#nullable restore
#line 37 "/Areas/PIM/Views/Product/_AddEdit.cshtml"
                                        Write(error);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n");
#nullable restore
#line 38 "/Areas/PIM/Views/Product/_AddEdit.cshtml"
                     if(error.Equals("Entity has been modified", StringComparison.InvariantCultureIgnoreCase)) 
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <div>\r\n                            ");
#nullable restore
#line 40 "/Areas/PIM/Views/Product/_AddEdit.cshtml"
                       Write(ValidationMessages.EntityModifiedError);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                            ");
#nullable restore
#line 41 "/Areas/PIM/Views/Product/_AddEdit.cshtml"
                       Write(Html.ActionLink("Reload", "Edit", new { id = Model.ProductId, returnurl = Model.ReturnUrl }, new { @class = "btn btn-default m-l-sm" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                        </div>\r\n");
#nullable restore
#line 43 "/Areas/PIM/Views/Product/_AddEdit.cshtml"
                    }
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("            </div>\r\n        </div>\r\n");
#nullable restore
#line 46 "/Areas/PIM/Views/Product/_AddEdit.cshtml"
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    <div class=\"ibox\">\r\n\r\n        <div class=\"tabs-container\">\r\n            <ul");
            BeginWriteAttribute("id", " id=\"", 1898, "\"", 1940, 2);
#nullable restore
#line 50 "/Areas/PIM/Views/Product/_AddEdit.cshtml"
WriteAttributeValue("", 1903, Model.CustomFieldEntityId, 1903, 28, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1931, "page-tabs", 1931, 9, true);
            EndWriteAttribute();
            WriteLiteral(" class=\"nav nav-tabs\" role=\"tablist\">\r\n                <li class=\"active\"><a class=\"nav-link active\" data-toggle=\"tab\"");
            BeginWriteAttribute("href", " href=\"", 2059, "\"", 2112, 3);
            WriteAttributeValue("", 2066, "#", 2066, 1, true);
#nullable restore
#line 51 "/Areas/PIM/Views/Product/_AddEdit.cshtml"
WriteAttributeValue("", 2067, Model.CustomFieldEntityId.ToLower(), 2067, 38, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2105, "product", 2105, 7, true);
            EndWriteAttribute();
            WriteLiteral(">Product</a></li>\r\n            </ul>\r\n\r\n            <div class=\"tab-content\"");
            BeginWriteAttribute("id", " id=\"", 2189, "\"", 2233, 2);
#nullable restore
#line 54 "/Areas/PIM/Views/Product/_AddEdit.cshtml"
WriteAttributeValue("", 2194, Model.CustomFieldEntityId, 2194, 28, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2222, "tab-content", 2222, 11, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n\r\n                <div role=\"tabpanel\"");
            BeginWriteAttribute("id", " id=\"", 2275, "\"", 2325, 2);
#nullable restore
#line 56 "/Areas/PIM/Views/Product/_AddEdit.cshtml"
WriteAttributeValue("", 2280, Model.CustomFieldEntityId.ToLower(), 2280, 38, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2318, "product", 2318, 7, true);
            EndWriteAttribute();
            WriteLiteral(" class=\"tab-pane active\">\r\n                    <div class=\"panel-body\">\r\n                        <div class=\"row\">\r\n                            <div class=\"col-md-6\">\r\n                                <div class=\"form-group\">\r\n                                    <label for=\"NewCategoryId\">Category</label>\r\n");
#nullable restore
#line 63 "/Areas/PIM/Views/Product/_AddEdit.cshtml"
                                     if (Model.IsReadOnlyField())
                                    {
                                        Write(Html.HiddenFor(x => x.CategoryId, new { @class = "form-control", id = "NewCategoryId", name = "NewCategoryId" }));

                                        if(!string.IsNullOrEmpty(Model.CategoryId))
                                        {
                                            if(!string.IsNullOrEmpty(Model.Category?.FriendlyId))
                                            {
                                                if (!string.IsNullOrEmpty(Model.Category?.Name))
                                                {
                                                    Write(Html.TextBox(Model.CategoryId, Model.Category.FriendlyId + " - " + Model.Category.Name, new { @class = "form-control " + Model.ReadOnlyFieldClass() }));
                                                }
                                            }
                                        }                                        
                                    }
                                    else
                                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <select id=\"NewCategoryId\" name=\"NewCategoryId\" class=\"form-control select2 category-select\" style=\"width:100%\">\r\n");
#nullable restore
#line 80 "/Areas/PIM/Views/Product/_AddEdit.cshtml"
                                             if (Model.Category != null && Model.Category.CategoryId != null)
                                            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                                <option");
            BeginWriteAttribute("value", " value=\"", 3855, "\"", 3889, 1);
#nullable restore
#line 82 "/Areas/PIM/Views/Product/_AddEdit.cshtml"
WriteAttributeValue("", 3863, Model.Category.CategoryId, 3863, 26, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" selected>");
#nullable restore
#line 82 "/Areas/PIM/Views/Product/_AddEdit.cshtml"
                                                                                       Write(Model.Category.FriendlyId);

#line default
#line hidden
#nullable disable
            WriteLiteral(" - ");
#nullable restore
#line 82 "/Areas/PIM/Views/Product/_AddEdit.cshtml"
                                                                                                                         Write(Model.Category.Name);

#line default
#line hidden
#nullable disable
            WriteLiteral("</option>\r\n");
#nullable restore
#line 83 "/Areas/PIM/Views/Product/_AddEdit.cshtml"
                                            }

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        </select>\r\n");
#nullable restore
#line 85 "/Areas/PIM/Views/Product/_AddEdit.cshtml"
                                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("                                </div>\r\n                            </div>\r\n                            <div class=\"col-md-6\">\r\n                                <fieldset>\r\n                                    <div class=\"form-group\">\r\n                                        <label class=\"required\">Id</label>\r\n                                        ");
#nullable restore
#line 91 "/Areas/PIM/Views/Product/_AddEdit.cshtml"
                                   Write(Html.TextBoxFor(x => x.FriendlyId, new { @id = "friendly-id-input", @class = "form-control " + @Model.ReadOnlyFieldClass(), @placeholder = "" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                                    </div>
                                </fieldset>
                            </div>
                            <div class=""col-md-6"">
                                <fieldset>
                                    <div class=""form-group"">
                                        <label class=""required"">Name</label>
                                        ");
#nullable restore
#line 98 "/Areas/PIM/Views/Product/_AddEdit.cshtml"
                                   Write(Html.TextBoxFor(x => x.Name, new { @id = "name-input", @class = "form-control " + Model.ReadOnlyFieldClass()}));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                                    </div>

                                    <div class=""form-group"">
                                        <label for=""Description"">Description</label>
                                        ");
#nullable restore
#line 102 "/Areas/PIM/Views/Product/_AddEdit.cshtml"
                                   Write(Html.TextAreaFor(x => x.Description, new { @class = "form-control", @id="description-input", rows = 10 }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                                    </div>
                                </fieldset>
                            </div>
                        </div>
                    </div>
                </div>
            </div>
        </div>

        <div class=""ibox-content"">
            <div class=""clearfix button-content"">
                <button type=""submit"" class=""btn btn-primary"">
                    <i class=""fa fa-download""></i>
                    Save
                </button>

                <a");
            BeginWriteAttribute("href", " href=\"", 5971, "\"", 5988, 1);
#nullable restore
#line 120 "/Areas/PIM/Views/Product/_AddEdit.cshtml"
WriteAttributeValue("", 5978, link, 5978, 10, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(@" class=""btn btn-default""> Back</a>
            </div>
        </div>
    </div>
</div>

");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "8fb7340931626c9ef7797ed4766f651af6e29f53f4a06865b16f98a204314b7c19238", async() => {
                return;
            }
            );
            __Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.Razor.TagHelpers.UrlResolutionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n<link href=\"https://cdn.jsdelivr.net/npm/select2@4.1.0-rc.0/dist/css/select2.min.css\" rel=\"stylesheet\" />\r\n<script src=\"https://cdn.jsdelivr.net/npm/select2@4.1.0-rc.0/dist/js/select2.min.js\"></script>\r\n\r\n<script>\r\n    $(\'.readonly-field\').attr(\'readonly\', \'readonly\');\r\n\r\n    let categorySelect;\r\n\r\n    $(document).ready(function () {\r\n\r\n        categorySelect = $(\'.category-select\');\r\n\r\n        categorySelect.select2({\r\n            placeholder: \"Search category...\",\r\n            allowClear: true\r\n        });\r\n\r\n        if (\'");
#nullable restore
#line 147 "/Areas/PIM/Views/Product/_AddEdit.cshtml"
         Write(Model.IsEditMode);

#line default
#line hidden
#nullable disable
            WriteLiteral("\' === ");
            WriteLiteral("\'False\' || !\'");
#nullable restore
#line 147 "/Areas/PIM/Views/Product/_AddEdit.cshtml"
                                                      Write(Model.CategoryId);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"') {
            searchCategories("""", populateCategorySelect);
        }

        $('#friendly-id-input').on('change', function () {
            $('#friendly-id-input').valid();
        });

        categorySelect.on('select2:open', function (e) {
            var searchField = $('.select2-search__field');

            searchField.off('input');
            searchField.attr('placeholder', 'Type to search...');

            searchField.on('input', function () {
                var searchQuery = $(this).val();
                searchCategories(searchQuery, populateCategorySelect);
            });
        });

        $('#form-content').validate({
            ignore: """",
            rules: {
                'Name': {
                    required: true,
                },
                'FriendlyId': {
                    required: true,
                    minlength: 3
                }
            },
            messages: {
                'Name': {
                    required: """);
            WriteLiteral(@"Name is required"",
                },
                'FriendlyId': {
                    required: ""Id is required"",
                    minlength: ""Id must be at least 3 characters long""
                }
            },
            errorClass: ""error"",
            validClass: ""success"",
            errorPlacement: function (error, element) {
                error.insertAfter(element);
            },
        });


    });

    function searchCategories(searchQuery, onSuccessCallback) {
        AjaxManager.Send('/Pim/Category/SearchMinified?searchQuery=' + encodeURIComponent(searchQuery), {
            type: 'POST',
            contentType: 'application/json',
            callback: function (data, success) {

                if (success) {
                    onSuccessCallback(data);
                }
                else {
                    console.error(""Something went wrong when searching for categories..."");
                }
            }
        });
    }

    function populateCategorySelect(data) {
        categorySelect.empty();

        var defaultOption = new Option('Select category...', '', true, true);
        categorySelect.append(defaultOption);

        data.forEach(function (item) {
            var newOption = new Option(item.displayId + ' - ' + item.name, item.id, false, false);
            categorySelect.append(newOption);
        });

        categorySelect.trigger('change');
    }

</script>

");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<ProductAddOrEditViewModel> Html { get; private set; } = default!;
        #nullable disable
    }
}
#pragma warning restore 1591
