// Tests the Scene Rail tab and its SectorSceneController: the stat cards and mode pill, freecam,
// the visualizers, the object browser (scan, search, refresh, focus), the copy forge, delete, and
// the rules beneath them (categories, search and paging, reset on a scene change, lost targets).
using System.Linq;
using System.Reflection;
using HostStubs;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Alranix.SpawnBrowser.Tests
{
    /// <summary>
    /// Drives the Scene Rail through the overlay, and also calls the private scene controller
    /// directly for queries, refreshes and copy forge.
    /// </summary>
    public sealed class SceneRailTests : PluginFixture
    {
        /// <summary>
        /// Reflection on the private _scene field. A renamed field makes GetValue throw a
        /// NullReferenceException.
        /// </summary>
        private SectorSceneController Scene => (SectorSceneController)Plugin.GetType().GetField("_scene", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Plugin);

        /// <summary>
        /// The text of the label drawn right after the label with exactly this text.
        /// </summary>
        private static string After(string label) => Engine.Drawn.Where(d => d.Kind == "label").SkipWhile(d => d.Text != label).ElementAt(1).Text;

        /// <summary>
        /// Types into the field after the "Search" label, then runs a frame so the filtered list is
        /// drawn.
        /// </summary>
        private void Search(string text)
        {
            Type("Search", text);
            Engine.RunFrame();
        }

        [Fact]
        public void StatCardsCountTheSceneAndPillFollowsTheMode()
        {
            // The counts come from the example world: 15 tracked objects, 4 level points and 13
            // mesh objects.
            OpenTab("Scene Rail");
            Assert.Equal("15", After("Tracked Objects"));
            Assert.Equal("4", After("Level Points"));
            Assert.Equal("13", After("Mesh Objects"));
            Assert.True(Drew("label", "PLAYER VIEW"));

            // The mode pill changes from player view to freecam, and then to copy forge once a
            // copy is armed.
            Click("Enter Freecam");
            Assert.True(Drew("label", "FREECAM ACTIVE"));

            Search("Crate");
            Click("Copy");
            Assert.True(Drew("label", "COPY FORGE ACTIVE"));
        }

        [Fact]
        public void FreecamFliesTheDetachedCameraWhileHiddenAndExitPutsItBack()
        {
            Transform camera = World.Camera.transform;
            OpenTab("Scene Rail");
            Click("Enter Freecam");
            // Entering freecam detaches the camera from the player.
            Assert.Null(camera.parent);
            Assert.StartsWith("Freecam enabled.", Toast);

            // With the window open the keys are left to the window.
            Engine.HoldKey(KeyCode.W, 3);
            // Three frames of W with the window open leave the camera at its start of (0, 1.6, 0).
            Assert.Equal(new Vector3(0f, 1.6f, 0f), camera.position);

            // Open toggles the window closed, and five frames of W then carry the camera 4 units
            // along z.
            Open();
            Engine.HoldKey(KeyCode.W, 5);
            Assert.Equal(4f, camera.position.z, 3);
            Engine.MoveMouse(50f, Screen.height);
            Assert.Equal(100f, camera.eulerAngles.y, 1);
            // The player stays put while the camera flies, and the game's Up input is disabled.
            Assert.Equal(Vector3.zero, World.LocalPlayer.transform.position);
            Assert.True(InputManager.instance.IsDisabled(InputKey.Up));

            // Open reopens the window to reach Exit Freecam. Exit reparents the camera at 1.6
            // above the player, facing forward.
            Open();
            Click("Exit Freecam");
            Assert.Same(World.LocalPlayer.transform, camera.parent);
            Assert.Equal(new Vector3(0f, 1.6f, 0f), camera.localPosition);
            Assert.Equal(Vector3.forward, camera.forward);
            Assert.Equal("Freecam disabled. Camera returned to the player.", Toast);
        }

        [Fact]
        public void EachVisualizerDrawsItsOwnMarksWithTheWindowClosed()
        {
            // OpenTab opens the window on Scene Rail, and Open then closes it, so each Show call
            // starts closed.
            OpenTab("Scene Rail");
            Open();

            // Opens, flips the toggles, closes, and lists the kinds the next GUI pass drew.
            string Show(params string[] toggles)
            {
                Open();
                foreach (string toggle in toggles)
                {
                    Click(toggle);
                }
                Open();
                // After closing, one more frame gives a GUI pass with no window, so Drawn holds
                // only the marks.
                Engine.RunFrame();
                return string.Join(",", Engine.Drawn.Select(d => d.Kind).Distinct().OrderBy(k => k));
            }

            // The toggles carry over between calls. This call turns Level Points on. The next
            // turns it off and Mesh Lines on, then Mesh Lines off and Mesh Bounds on, and the last
            // turns Mesh Bounds off, so nothing is drawn.
            Assert.Equal("label,line", Show("Level Points"));
            Assert.True(Drew("label", "Level Point 1"));
            Assert.False(Drew("label", "Crate"));

            Assert.Equal("label,line", Show("Level Points", "Mesh Lines"));
            Assert.True(Drew("label", "Crate"));
            Assert.False(Drew("label", "Level Point"));

            Assert.Equal("box", Show("Mesh Lines", "Mesh Bounds"));
            Assert.Equal(string.Empty, Show("Mesh Bounds"));
        }

        [Fact]
        public void BrowserListsTrackedObjectsSearchesRefreshesAndFocuses()
        {
            // A child of the plug-in and an object holding a Camera both have colliders, yet both
            // are left out of the list.
            GameObject gizmo = new GameObject("Plugin Gizmo");
            gizmo.transform.SetParent(Plugin.transform, false);
            gizmo.AddComponent<BoxCollider>();
            GameObject spectator = new GameObject("Spectator Camera");
            spectator.AddComponent<Camera>();
            spectator.AddComponent<BoxCollider>();

            OpenTab("Scene Rail");
            Assert.True(Drew("label", "Crate"));
            Assert.True(Drew("label", "Enemy - Duck(Clone)"));
            Assert.False(Drew("label", "Enable"));
            Assert.False(Drew("label", "Plugin Gizmo"));
            Assert.False(Drew("label", "Spectator Camera"));

            Search("crate");
            Assert.True(Drew("label", "Showing 1 of 1 scene object matches."));
            // A new object isn't listed until Refresh. Refresh then shows 2 crate matches and a
            // scan total of 16, up from 15.
            new GameObject("Crate Lid").AddComponent<BoxCollider>();
            Engine.RunFrame();
            Assert.True(Drew("label", "Showing 1 of 1 "));
            Click("Refresh");
            Assert.True(Drew("label", "Showing 2 of 2 "));
            Assert.Equal("Scene scan found 16 object(s).", Toast);

            // Focus on the first row selects the crate and turns the camera so its forward points
            // at the crate.
            Click("Focus");
            Assert.Equal("Focused Crate.", Toast);
            Assert.Equal(World.Crate.GetInstanceID(), State.SelectedSceneObjectId);
            Assert.Equal("Crate", After("Selected Object"));
            Vector3 toCrate = World.Crate.transform.position - World.Camera.transform.position;
            Assert.Equal(toCrate.normalized, World.Camera.transform.forward);
        }

        [Fact]
        public void CopyForgeCopiesMeshesFollowsCameraPlacesOnOutsideClickAndAborts()
        {
            OpenTab("Scene Rail");
            Search("Crate");
            Click("Copy");
            Assert.StartsWith("Copy forge armed for Crate.", Toast);
            // Arming creates exactly one marker, placed on the copy's root.
            SectorPlacedCopyMarker marker = Object.FindObjectsByType<SectorPlacedCopyMarker>(FindObjectsSortMode.None).Single();
            GameObject copy = marker.gameObject;
            Assert.Equal("Crate", marker.SourceName);
            MeshFilter part = copy.GetComponentInChildren<MeshFilter>();
            Mesh source = World.Crate.GetComponent<MeshFilter>().sharedMesh;
            // The copy gets its own mesh of the same size and its own material. It has no
            // colliders and no Photon views, and holds exactly two behaviours.
            Assert.NotSame(source, part.sharedMesh);
            Assert.Equal(source.bounds.size, part.sharedMesh.bounds.size);
            Assert.NotSame(World.Crate.GetComponent<MeshRenderer>().sharedMaterial, part.GetComponent<MeshRenderer>().sharedMaterial);
            Assert.Empty(copy.GetComponentsInChildren<Collider>(true));
            Assert.Empty(copy.GetComponentsInChildren<PhotonView>(true));
            Assert.Equal(2, copy.GetComponentsInChildren<MonoBehaviour>(true).Length);
            // An unplaced copy is left out of a scan.
            Click("Refresh");
            Assert.False(Drew("label", "Copy of Crate"));

            // Held 4 m in front of the camera, following it.
            World.LocalPlayer.transform.position = new Vector3(5f, 0f, 0f);
            // The player was moved to x 5, and the copy sits at (5, 1.6, 4), which is 4 along +z
            // from the camera at 1.6 above the player.
            Engine.RunFrame();
            Assert.Equal(new Vector3(5f, 1.6f, 4f), copy.transform.position);

            // A click at (300, 300) leaves the forge active. A click at (1600, 900) places the
            // copy.
            Engine.ClickMouse(0, 300f, 300f);
            Assert.True(Drew("label", "COPY FORGE ACTIVE"));
            Engine.ClickMouse(0, 1600f, 900f);
            Assert.Equal("Placed a copy of Crate.", Toast);
            Engine.RunFrame();
            Assert.True(Drew("label", "PLAYER VIEW"));
            Assert.True(Drew("label", "Copy of Crate"));
            // Once placed, the copy stays put when the player moves back.
            World.LocalPlayer.transform.position = Vector3.zero;
            Engine.RunFrame();
            Assert.Equal(new Vector3(5f, 1.6f, 4f), copy.transform.position);

            // Abort destroys the unplaced copy and its cloned mesh; a destroyed object tests
            // false. The placed copy stays.
            Click("Copy");
            SectorPlacedCopyMarker unplaced = Object.FindObjectsByType<SectorPlacedCopyMarker>(FindObjectsSortMode.None).Single(m => m != marker);
            Mesh clone = unplaced.GetComponentInChildren<MeshFilter>().sharedMesh;
            Click("Abort Copy Forge");
            Assert.Equal("Copy cancelled.", Toast);
            Assert.False(unplaced);
            Assert.False(clone);
            Assert.True(copy);
        }

        [Fact]
        public void DeleteRemovesLocalObjectsAndIsDisabledForPlayersAndNetworkedOnes()
        {
            OpenTab("Scene Rail");
            Search("Crate");
            Click("Focus");
            Click("Delete");
            Assert.Equal("Deleted Crate.", Toast);
            Assert.False(World.Crate);
            // Deleting the selected object clears the selection to 0 and empties the filtered
            // list.
            Assert.Equal(0, State.SelectedSceneObjectId);
            Assert.False(Drew("label", "Selected Object"));
            Assert.True(Drew("label", "Showing 0 of 0 "));

            // The Delete button of the row drawn for this object; a missing row fails the lookup.
            bool DeleteEnabled(string name)
            {
                // Skips to the row's name label and takes the first Delete button after it. First
                // throws if there is no such button.
                Search(name);
                return Engine.Drawn.SkipWhile(d => d.Kind != "label" || d.Text != name).First(d => d.Kind == "button" && d.Text == "Delete").Enabled;
            }
            // The networked door and the player avatar can't be deleted, and both remain.
            Assert.False(DeleteEnabled("Vault Door"));
            Assert.False(DeleteEnabled("Player Avatar - Rin"));
            Assert.True(World.NetworkDoor);
            Assert.True(World.LocalPlayer);
        }

        [Fact]
        public void CategoriesDecideWhatCanBeCopiedOrDeleted()
        {
            new GameObject("Copied Crate").AddComponent<SectorPlacedCopyMarker>();
            GameObject netCrate = new GameObject("Net Crate");
            netCrate.AddComponent<BoxCollider>();
            new GameObject("Net Part").AddComponent<PhotonView>().transform.SetParent(netCrate.transform, false);
            // Refreshes the cache so the three objects made above are included.
            Scene.RefreshSceneCacheNow();

            string Row(string name)
            {
                SectorSceneObjectInfo info = Scene.QueryObjects(string.Empty).Entries.Single(e => e.Name == name);
                // Each row reads as the category, then " copy" and " delete" for the allowed
                // actions, for example "Enemy copy delete".
                return info.Category + (info.CanCopy ? " copy" : string.Empty) + (info.CanDelete ? " delete" : string.Empty);
            }

            Assert.Equal("Player copy", Row("Player Avatar - Rin"));
            Assert.Equal("Enemy copy delete", Row("Enemy - Clown(Clone)"));
            Assert.Equal("Valuable copy delete", Row("Valuable Vase(Clone)"));
            Assert.Equal("Extraction copy delete", Row("Extraction Point B"));
            // An object with a placed-copy marker can be deleted but not copied.
            Assert.Equal("Placed Copy delete", Row("Copied Crate"));
            Assert.Equal("Network copy", Row("Vault Door"));
            // Some Network objects can be copied, like Vault Door, while this one allows neither
            // action.
            Assert.Equal("Network", Row("Pun Manager"));
            Assert.Equal("Mesh copy delete", Row("Bulb"));
            Assert.Equal("Collider delete", Row("Invisible Barrier"));
            // A Photon view below the object protects it too.
            Assert.Equal("Collider", Row("Net Crate"));
        }

        [Fact]
        public void SearchMatchesNameOrPathOrCategoryIgnoringCaseAndPagesAtForty()
        {
            OpenTab("Scene Rail");
            // The query is trimmed and matched ignoring case. It also matches a path ("street
            // lamp") and a category ("collider").
            Assert.Equal("Crate", Scene.QueryObjects(" CRATE ").Entries.Single().Name);
            Assert.Equal("Bulb", Scene.QueryObjects("street lamp").Entries.Single().Name);
            Assert.Equal("Invisible Barrier", Scene.QueryObjects("collider").Entries.Single().Name);
            // A blank query matches all 15 tracked objects.
            Assert.Equal(15, Scene.QueryObjects("  ").TotalMatches);

            for (int index = 0; index < 45; index++)
            {
                new GameObject("Pile " + index).AddComponent<BoxCollider>();
            }
            // The scan is redone when the window opens again.
            Open();
            // The first Open closes the window and this one reopens it, which runs the scan that
            // finds the 45 piles.
            Open();
            Search("pile");
            // 45 piles match but a page shows 40, and the page ends at "Pile 39", so piles 0 to 39
            // come first.
            Assert.True(Drew("label", "Showing 40 of 45 scene object matches."));
            Assert.Equal("Pile 39", Scene.QueryObjects("pile").Entries.Last().Name);
        }

        [Fact]
        public void SceneChangeEndsFreecamDropsUnplacedCopyAndClearsCache()
        {
            OpenTab("Scene Rail");
            Click("Enter Freecam");
            Search("Crate");
            Click("Copy");
            GameObject copy = Object.FindObjectsByType<SectorPlacedCopyMarker>(FindObjectsSortMode.None).Single().gameObject;
            Open();
            Engine.HoldKey(KeyCode.W, 2);

            // The checks run right after ChangeLevel with no frame in between. The camera is back
            // on the player, the unplaced copy is gone and the cache is empty.
            RunManager.instance.ChangeLevel(true, false, RunManager.ChangeLevelType.Normal);
            Assert.Same(World.LocalPlayer.transform, World.Camera.transform.parent);
            Assert.Equal(new Vector3(0f, 1.6f, 0f), World.Camera.transform.localPosition);
            Assert.False(copy);
            SectorSceneSnapshot snapshot = Scene.GetSnapshot();
            Assert.Equal(0, snapshot.TrackedObjects);
            Assert.Equal("PLAYER VIEW", snapshot.ModeLabel);
        }

        [Fact]
        public void FocusUnderFreecamKeepsTheAimWhenFlyingResumes()
        {
            OpenTab("Scene Rail");
            Click("Enter Freecam");
            Search("Crate");
            Click("Focus");
            // Closing resumes flying, and after a frame the camera still faces the crate.
            Open();
            Engine.RunFrame();
            Vector3 toCrate = World.Crate.transform.position - World.Camera.transform.position;
            Assert.Equal(toCrate.normalized, World.Camera.transform.forward);
        }

        [Fact]
        public void LostObjectsAndMissingCameraAreReported()
        {
            OpenTab("Scene Rail");
            // The barrier has only a collider, so copy forge refuses it.
            Scene.BeginCopyForge(Scene.QueryObjects("Invisible Barrier").Entries.Single().InstanceId);
            Assert.Equal("Invisible Barrier has no meshes to copy.", Toast);

            Search("Crate");
            // The crate is destroyed under its listed row. Delete reports it as gone and drops it
            // from the list.
            Object.Destroy(World.Crate);
            Click("Delete");
            Assert.Equal("That object is no longer in the scene. Refresh the browser.", Toast);
            Assert.True(Drew("label", "Showing 0 of 0 "));

            Click("Enter Freecam");
            // Losing the camera ends freecam on the next frame. After that, Enter Freecam is
            // refused, and Focus still selects but can't aim.
            Object.Destroy(World.Camera.gameObject);
            Engine.RunFrame();
            Assert.Equal("Freecam camera was lost. Freecam disabled.", Toast);
            Click("Enter Freecam");
            Assert.Equal("No active camera for freecam.", Toast);

            Search("Bulb");
            Click("Focus");
            Assert.Equal("Selected Bulb. No camera to point at it.", Toast);
            Assert.Equal("Bulb", After("Selected Object"));
        }
    }
}
