using System;
using System.Threading.Tasks;
using Bralenix.Models;
using Bralenix.Services;
using Livet;
using Reactive.Bindings;

namespace Bralenix.ViewModels
{
    public class InformationDialogViewModel : ViewModel
    {
        private readonly InformationDialogService _service;

        public ReactiveProperty<string> ProductVersion { get; } = new ReactiveProperty<string>(string.Empty);
        public ReactiveProperty<string> CopyRight { get; } = new ReactiveProperty<string>(string.Empty);
        
        // Button Command
        public ReactiveCommand SaveLogCommand { get; } = new ReactiveCommand();
        public ReactiveCommand OkCommand { get; } = new ReactiveCommand();

        public InformationDialogViewModel(string productName, string version, string copyRight, InformationDialogService service,
                                          Action<string, MessageDialogViewModel.MessageType> showMessage, Action closeAction)
        {
            // Removes a fixed leading word and its space wherever it occurs in the name before the
            // version line is built; name "Tool" and version "1.2" give "Tool Version 1.2".
            productName = productName.Replace("Contoso ", "");
            this.ProductVersion.Value = productName + " Version " + version;
            this.CopyRight.Value = copyRight;
            _service = service;

            this.SaveLogCommand.Subscribe(async () =>
                                          {
                                              // ConfigureAwait(true) resumes on the captured
                                              // context, so showMessage runs on the UI thread.
                                              var (result, message) = await SaveAnalysisDataToPro4().ConfigureAwait(true);
                                              if (!result)
                                              {
                                                  // An empty message means the save dialog was
                                                  // cancelled, so nothing is shown.
                                                  if (string.IsNullOrEmpty(message))
                                                  {
                                                      return;
                                                  }

                                                  showMessage?.Invoke(message, MessageDialogViewModel.MessageType.Error);
                                              }
                                              else
                                              {
                                                  showMessage?.Invoke(Bralenix.Properties.Resources.Message_Info_SaveApplicationLogSucceed,
                                                                      MessageDialogViewModel.MessageType.Info);
                                              }
                                          });

            // OK only runs the caller's close action.
            this.OkCommand.Subscribe(closeAction);
        }

        private async Task<(bool, string)> SaveAnalysisDataToPro4()
        {
            var filePath = this._service.SelectAnalysisDataFileSavePath();
            if (string.IsNullOrEmpty(filePath))
            {
                // Failing with an empty message tells SaveLogCommand to stay silent.
                return (false, string.Empty);
            }

            var (result, message) = await AnalysisData.SaveAnalysisDataToPro4Async(filePath).ConfigureAwait(true);
            // Only Failed and InternalError are errors; any other result counts as success. Each
            // error uses the returned message when present, otherwise a generic resource text.
            switch (result)
            {
                case AnalysisData.AnalysisDataResult.Failed:
                    return !string.IsNullOrEmpty(message)
                               ? (false, message)
                               : (false, Bralenix.Properties.Resources.Message_Error_SaveFileFailed);

                case AnalysisData.AnalysisDataResult.InternalError:
                    return !string.IsNullOrEmpty(message)
                               ? (false, message)
                               : (false, Bralenix.Properties.Resources.Message_Error_Internal);
            }

            return (true, string.Empty);
        }
    }
}
