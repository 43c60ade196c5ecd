// Shared start for the tests: a fresh engine, the example's game world and the plug-in loaded as
// the host loads it, with short helpers to click, type and read the overlay's toasts.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using HostStubs;
using SelviRex.Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Alranix.SpawnBrowser.Tests
{
    public abstract class PluginFixture : IDisposable
    {
        protected readonly World World;
        protected readonly MonoBehaviour Plugin;
        protected readonly string ConfigFolder;

        protected PluginFixture()
        {
            Engine.Reset();
            ConfigFolder = Path.Combine(Path.GetTempPath(), "selvirex-tests", Guid.NewGuid().ToString("N"));
            World = World.Build();
            Plugin = PluginHost.Load(ConfigFolder);
            Engine.RunFrame();
        }

        public void Dispose()
        {
            Engine.Reset();
            if (Directory.Exists(ConfigFolder))
            {
                Directory.Delete(ConfigFolder, true);
            }
        }

        internal SectorOverlayState State => (SectorOverlayState)Plugin.GetType().GetField("_state", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Plugin);

        internal string Toast => State.FlashMessage;

        protected void Open()
        {
            Engine.PressKey(KeyCode.Insert);
        }

        /// <summary>
        /// Clicks the control and runs the frame in which the plug-in applies the click.
        /// </summary>
        protected void Click(string text, int index = 0)
        {
            Assert.True(Engine.Click(text, index), "no enabled control starting with '" + text + "'");
            Engine.RunFrame();
        }

        protected void OpenTab(string tabTitle)
        {
            if (!State.Visible)
            {
                Open();
            }
            Click(tabTitle);
        }

        protected void Type(string after, string text)
        {
            Assert.True(Engine.Type(after, text), "no field after '" + after + "'");
        }

        /// <summary>
        /// Types a line into the command deck and runs it.
        /// </summary>
        protected void Command(string line)
        {
            OpenTab("Ops Deck");
            Type("Examples:", line);
            Click("Run");
        }

        protected static bool Drew(string kind, string text) => Engine.Drawn.Any(c => c.Kind == kind && c.Text.StartsWith(text, StringComparison.Ordinal));
    }
}
