using System;
using System.Collections.Generic;
using System.Threading;
using CalneVio.Media.Controllers;
using CalneVio.Tests.Shell;
using Torrora.Media.Sync;
using Xunit;

namespace CalneVio.Tests.MediaUi
{
    /// <summary>
    /// CalneVio.Media's waiting state for a folder list add or remove (ComputerFsdsController hands the service's
    /// AddListStarted/RemoveListStarted to TaskStarted): a view shows it only once the task outlasts the minimum
    /// wait of two seconds.
    /// </summary>
    public class TaskWaitingStateHelperTests
    {
        [Fact]
        public void TaskShorterThanTheMinimumWaitShowsNoWaitingState()
        {
            var service = InterfaceDouble<ISyncService>.With(new Dictionary<string, object>
            {
                { "add_AfterRefreshComplete", null }, { "add_DestinationRefreshStarting", null }, { "add_RefreshFailed", null },
                { "add_SourceReady", null }, { "add_SourceRefreshStarting", null }, { "add_DataSourceLoadStarting", null },
                { "add_DataSourceLoadComplete", null }, { "add_DataSourceLoadFailed", null },
            });
            var helper = new TaskWaitingStateHelper(service);
            int waitingStates = 0;
            helper.EnableWaitingState += (sender, e) => Interlocked.Increment(ref waitingStates);

            helper.TaskStarted(null, EventArgs.Empty);
            Thread.Sleep(500);
            helper.TaskComplete(null, EventArgs.Empty);

            Assert.Equal(0, waitingStates);
        }
    }
}
