/*
 * FilteringList for task log rows; the caller must pass the property-name provider, though it may
 * be null.
 */
using System;
using System.Collections.Generic;
using Bralenix.ViewModels.ContentVMs;

namespace Bralenix.Models.Filtering
{
    public class TaskFilterList : FilteringList<TaskDataLogViewModel>
    {
        public TaskFilterList(IEnumerable<TaskDataLogViewModel> originalList, Func<List<string>> getAvailableProperties) : base(originalList, getAvailableProperties)
        {
        }
    }
}
