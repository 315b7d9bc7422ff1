using System;
using System.Collections.Generic;
using System.Linq;
using Reactive.Bindings;

using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.TransferredFiles;
using Umbrella.Common.Util;

namespace Bralenix.ViewModels.ContentVMs
{
    public class DeviceTransferredFileVm
    {
        public ReactiveProperty<string> DatabaseAvailableMemory { get; } = new ReactiveProperty<string>();

        public ReactiveCollection<TransferredFileDataVm> TemplateList { get; } = new ReactiveCollection<TransferredFileDataVm>();

        public ReactiveCollection<TransferredFileDataVm> DatabaseList { get; } = new ReactiveCollection<TransferredFileDataVm>();


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="dev">TransferredFilesCsv</param>
        public DeviceTransferredFileVm(DeviceData dev)
        {
            try
            {
                DatabaseAvailableMemory.Value = $"{dev.DatabaseAvailableMemory.GetValueOrDefault()}B";
                var csv = new TransferredFilesCsvData(dev, 255);

                if (csv.TemplateList != null && csv.TemplateList.Any())
                {
                    InitConvertList(csv.TemplateList, TemplateList);
                }

                if (csv.DatabaseList != null && csv.DatabaseList.Any())
                {
                    InitConvertList(csv.DatabaseList, DatabaseList);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        private void InitConvertList(List<TransferredFileData> data, ReactiveCollection<TransferredFileDataVm> dataVm)
        {
            List<TransferredFileDataVm> convertFailedList = new List<TransferredFileDataVm>();
            List<TransferredFileDataVm> convertSucceedList = new List<TransferredFileDataVm>();
            data.ForEach(x =>
            {
                var d = new TransferredFileDataVm(x);
                if (x.Key == 0)
                {
                    convertFailedList.Add(d);
                }
                else
                {
                    convertSucceedList.Add(d);
                }
            });
            convertSucceedList.ForEach(dataVm.Add);
            convertFailedList.ForEach(dataVm.Add);
        }
    }
}
