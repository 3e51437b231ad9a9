/*
 * Renders a button that opens a hidden file picker, uploads the chosen file through the service
 * client and then previews the stored blob as an image. A click on the button goes through JS
 * interop, which receives the hidden InputFile's element reference. InputFile's own change event
 * runs Upload. A successful upload sets Cid, which raises CidChanged for two-way binding, closes
 * modals and forwards the change event to the parent's OnChange; a server message or exception is
 * shown through JS instead. Cid also decides the button label and style and whether the preview
 * image is drawn.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Threading.Tasks;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Client.Lib.Services;
using Welrodex.Lib.Data;

namespace Welrodex.Client.Lib.Shared
{
    public class FileUpload : ComponentBase
    {
        private const string CssScope = "b-4q0a1you1s";

        [Inject]
        private NavigationManager NavigationManager { set; get; }

        [Inject]
        private ServiceClient Client { get; set; }

        [Inject]
        private IJSRuntime JsRuntime { get; set; }

        private string _cid;

        private InputFile _inputFile;

        [Parameter]
        public EventCallback<InputFileChangeEventArgs> OnChange { get; set; }

        [Parameter]
        public string? Cid
        {
            get => _cid;
            // Assignments go through OnCidChange, so a parent re-supplying the current value
            // raises no CidChanged.
            set => OnCidChange(value);
        }

        private void OnCidChange(string? value)
        {
            if (_cid != value)
            {
                _cid = value;
                // The returned task is not awaited, so the setter returns before the parent's
                // handler finishes.
                CidChanged.InvokeAsync(value);
            }
        }

        [Parameter]
        public EventCallback<string?> CidChanged { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, CssScope);
            builder.OpenElement(2, "button");
            // An empty or whitespace Cid gives "btnTertiary ", and any other value gives
            // "btnTertiary btnSecondary btnSmall".
            builder.AddAttribute(3, "class", "btnTertiary " + (string.IsNullOrWhiteSpace(Cid) ? "" : "btnSecondary btnSmall"));
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenFileDialog));
            builder.AddAttribute(5, CssScope);
            builder.AddContent(6, string.IsNullOrWhiteSpace(Cid) ? "Choose a file" : "Replace");
            builder.CloseElement();
            builder.AddMarkupContent(7, "\r\n\r\n\t\r\n\t");
            builder.OpenComponent<InputFile>(8);
            builder.AddAttribute(9, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, Upload));
            builder.AddAttribute(10, "style", "display:none;");
            // _inputFile is filled only once this tree has rendered, and OpenFileDialog reads its
            // Element.
            builder.AddComponentReferenceCapture(11, value => _inputFile = (InputFile)value);
            builder.CloseComponent();
            if (!string.IsNullOrEmpty(Cid))
            {
                builder.OpenElement(12, "img");
                builder.AddAttribute(13, "class", "uploadImage");
                builder.AddAttribute(14, "src", NavigationManager.GetBlobUrl(Cid));
                builder.AddAttribute(15, "alt", "Image");
                builder.AddAttribute(16, CssScope);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        private async Task OpenFileDialog()
        {
            // The hidden input's element reference is handed to the JS function, so the visible
            // button stands in for the picker.
            await JsRuntime.InvokeVoidAsync("MyLib.UserClick", _inputFile.Element);
        }

        private async Task Upload(InputFileChangeEventArgs inputFileChangeEventArgs)
        {
            try
            {
                await JsRuntime.InvokeVoidAsync("MyLib.ShowSpinner", "Uploading");
                var fileUploadResult =
                    await Client.UploadFile<FileUploadResult>("Upload", inputFileChangeEventArgs);
                // A non-empty message from the server means the upload was refused: it is shown
                // and the method returns without touching Cid or calling OnChange.
                if (!string.IsNullOrWhiteSpace(fileUploadResult?.message))
                {
                    await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", fileUploadResult.message);
                    return;
                }
                // Going through the Cid property rather than _cid raises CidChanged when the id
                // changes.
                Cid = fileUploadResult?.cid;

                await JsRuntime.InvokeVoidAsync("MyLib.CloseAllModals");
                await OnChange.InvokeAsync(inputFileChangeEventArgs);
            }
            catch (Exception ex)
            {
                // Exceptions from the upload or from any of the JS calls all end here, and their
                // text is shown to the user.
                Console.WriteLine(ex);
                await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", ex.Message);
            }
        }
    }
}
