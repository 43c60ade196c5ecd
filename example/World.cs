// Builds the small game world the plug-in runs in, from the stand-in classes: levels and a run in
// progress, three players (the local one hurt, one dead), enemy setups and spawned enemies,
// items, valuable presets and enemy orbs, cosmetic boxes, valuables in the scene, level points,
// the truck's safety spawn, two extraction points, the token bank, props and a main camera.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Photon.Pun;
using UnityEngine;

namespace SelviRex.Example
{
    /// <summary>
    /// What Build made, for the example's world print and for the tests to check.
    /// </summary>
    public sealed class World
    {
        /// <summary>
        /// Handles to what Build made; Describe reads most of them, but finds enemies and valuables
        /// by searching the scene.
        /// </summary>
        public RunManager Run;
        public Level MainMenu;
        public Level Shop;
        public Level Lobby;
        public Level Arena;
        /// <summary>
        /// The same list object is assigned to Run.levels, so adding a level here also adds it to
        /// the run.
        /// </summary>
        public List<Level> RunLevels = new List<Level>();
        public PlayerAvatar LocalPlayer;
        public PlayerAvatar DeadPlayer;
        public PlayerAvatar HealthyPlayer;
        public PlayerController Controller;
        /// <summary>
        /// Only the three valuables placed in the scene, not their prefabs.
        /// </summary>
        public List<ValuableObject> Valuables = new List<ValuableObject>();
        public List<ExtractionPoint> ExtractionPoints = new List<ExtractionPoint>();
        public List<LevelPoint> LevelPoints = new List<LevelPoint>();
        public MetaManager Bank;
        public Camera Camera;
        public GameObject Crate;
        public GameObject NetworkDoor;

        /// <summary>
        /// The order matters: BuildItems reads StatsManager.instance, made in BuildRun, and
        /// BuildValuables indexes RunLevels[0] and [1], also filled by BuildRun.
        /// </summary>
        public static World Build()
        {
            World world = new World();
            world.BuildRun();
            world.BuildPlayers();
            world.BuildEnemies();
            world.BuildItems();
            world.BuildValuables();
            world.BuildRound();
            world.BuildProps();
            return world;
        }

        /// <summary>
        /// Each call makes a new GameObject, named as given, holding just that one component;
        /// nothing stops a second one of the same type.
        /// </summary>
        private static T Singleton<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

        /// <summary>
        /// The asset name is what Describe prints as the level; the menu levels get an empty
        /// narrative name.
        /// </summary>
        private static Level MakeLevel(string name, string narrativeName)
        {
            Level level = ScriptableObject.CreateInstance<Level>();
            level.name = name;
            level.NarrativeName = narrativeName;
            return level;
        }

        private void BuildRun()
        {
            Run = Singleton<RunManager>("Run Manager");
            MainMenu = MakeLevel("Level - Main Menu", string.Empty);
            Shop = MakeLevel("Level - Shop", "Service Station");
            Lobby = MakeLevel("Level - Lobby", "Truck Lobby");
            Arena = MakeLevel("Level - Arena", "Arena");
            RunLevels.Add(MakeLevel("Level - Manor", "Hollow Manor"));
            RunLevels.Add(MakeLevel("Level - Academy", "Gale Academy"));
            RunLevels.Add(MakeLevel("Level - Station", "Frost Station"));
            Run.levels = RunLevels;
            Run.levelMainMenu = MainMenu;
            Run.levelLobbyMenu = MakeLevel("Level - Lobby Menu", string.Empty);
            Run.levelLobby = Lobby;
            Run.levelShop = Shop;
            Run.levelTutorial = MakeLevel("Level - Tutorial", "Tutorial");
            Run.levelRecording = MakeLevel("Level - Recording", "Recording");
            Run.levelArena = new List<Level> { Arena };
            // The run starts in the first run level, so Describe begins with 'level: Level -
            // Manor'.
            Run.levelCurrent = RunLevels[0];
            Singleton<LevelGenerator>("Level Generator").Generated = true;

            StatsManager stats = Singleton<StatsManager>("Stats Manager");
            // Run currency starts at 5000 under the key 'currency'.
            stats.runStats["currency"] = 5000;
            Singleton<CurrencyUI>("Currency UI");
            Bank = Singleton<MetaManager>("Meta Manager");
            // Tokens are stored as the rarity's int value; Describe casts them back, printing
            // 'tokens: [Common]'.
            Bank.cosmeticTokens.Add((int)SemiFunc.Rarity.Common);
            Singleton<CosmeticTokenUI>("Cosmetic Token UI");
            Singleton<InputManager>("Input Manager");
            Singleton<MenuCursor>("Menu Cursor");
            Singleton<CursorManager>("Cursor Manager");
            Singleton<DebugCommandHandler>("Debug Command Handler");
            GameObject pun = new GameObject("Pun Manager");
            // The manager and its view share one GameObject, and the view is also set as the
            // manager's photonView.
            pun.AddComponent<PunManager>().photonView = pun.AddComponent<PhotonView>();
        }

        private void BuildPlayers()
        {
            // The local player stands at the origin with 40 of 100 HP and is set as isLocal and as
            // PlayerAvatar.instance; one other player is made dead with 0 HP, the third has 100.
            LocalPlayer = MakePlayer("Rin", "76561190000000001", 40, false, new Vector3(0f, 0f, 0f));
            LocalPlayer.isLocal = true;
            PlayerAvatar.instance = LocalPlayer;
            DeadPlayer = MakePlayer("Tomo", "76561190000000002", 0, true, new Vector3(3f, 0f, 1f));
            HealthyPlayer = MakePlayer("Kai", "76561190000000003", 100, false, new Vector3(-3f, 0f, 1f));

            Controller = Singleton<PlayerController>("Player Controller");
            // The controller points at the local avatar and copies its steam id; energy 12 of 40
            // prints as 'energy: 12/40'.
            Controller.playerAvatarScript = LocalPlayer;
            Controller.playerSteamID = LocalPlayer.steamID;
            Controller.EnergyStart = 40f;
            Controller.EnergyCurrent = 12f;

            PhysGrabber grabber = LocalPlayer.gameObject.AddComponent<PhysGrabber>();
            grabber.grabStrength = 1f;
            LocalPlayer.physGrabber = grabber;

            // Tagged 'MainCamera', the tag Unity's Camera.main looks for, and parented to the
            // local player 1.6 up, so it moves with the player until freecam detaches it.
            GameObject cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
            cameraObject.transform.SetParent(LocalPlayer.transform, false);
            cameraObject.transform.localPosition = new Vector3(0f, 1.6f, 0f);
            Camera = cameraObject.AddComponent<Camera>();
        }

        private static PlayerAvatar MakePlayer(string name, string steamId, int health, bool dead, Vector3 position)
        {
            GameObject body = new GameObject("Player Avatar - " + name);
            body.transform.position = position;
            // The body is a 0.6 by 1.8 by 0.6 mesh box; health and death head are linked to the
            // avatar both ways.
            AddMesh(body, new Vector3(0.6f, 1.8f, 0.6f));
            PlayerAvatar avatar = body.AddComponent<PlayerAvatar>();
            avatar.playerName = name;
            avatar.steamID = steamId;
            PlayerHealth playerHealth = body.AddComponent<PlayerHealth>();
            playerHealth.maxHealth = 100;
            playerHealth.health = health;
            playerHealth.playerAvatar = avatar;
            avatar.playerHealth = playerHealth;
            PlayerDeathHead head = new GameObject("Death Head - " + name).AddComponent<PlayerDeathHead>();
            // The death head is its own root object, 0.3 above the body's position.
            head.transform.position = position + Vector3.up * 0.3f;
            head.playerAvatar = avatar;
            avatar.playerDeathHead = head;
            if (dead)
            {
                // PlayerDeath is called only after health and death head are linked, so it runs on
                // a fully built avatar; Describe shows ', dead' from deadSet.
                avatar.PlayerDeath();
            }
            return avatar;
        }

        /// <summary>
        /// A prefab: registered first, so its components stay asleep as an asset's do.
        /// </summary>
        private static GameObject MakePrefab(string path)
        {
            // Named after the last path segment: 'Enemies/Enemy - Duck' gives 'Enemy - Duck'; a
            // path without '/' keeps the whole path, since LastIndexOf gives -1.
            GameObject prefab = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
            // Registered under the full path, which Resources.Load and the PrefabRefs made by
            // MakeRef use to find it.
            Resources.Register(path, prefab);
            return prefab;
        }

        private static PrefabRef MakeRef(string path)
        {
            // Makes no object, so it can also point at a prefab registered earlier, as the academy
            // goblet does.
            return new PrefabRef { prefabName = path.Substring(path.LastIndexOf('/') + 1), resourcePath = path };
        }

        private void BuildEnemies()
        {
            EnemyDirector director = Singleton<EnemyDirector>("Enemy Director");
            // Two setups at difficulty 1 and one each at 2 and 3.
            director.enemiesDifficulty1.Add(MakeEnemySetup("Enemy - Duck"));
            director.enemiesDifficulty1.Add(MakeEnemySetup("Enemy - Snatcher"));
            director.enemiesDifficulty2.Add(MakeEnemySetup("Enemy - Clown"));
            director.enemiesDifficulty3.Add(MakeEnemySetup("Enemy - Gnome"));

            // Two enemies already roam the level.
            SpawnEnemy(director, "Enemies/Enemy - Duck", new Vector3(12f, 0f, 6f));
            // Each path must match a setup made above, since SpawnEnemy loads the registered
            // prefab by path.
            SpawnEnemy(director, "Enemies/Enemy - Clown", new Vector3(-14f, 0f, 9f));
        }

        private static EnemySetup MakeEnemySetup(string name)
        {
            string path = "Enemies/" + name;
            GameObject prefab = MakePrefab(path);
            // The root holds EnemyParent and a child named 'Enable' holds the mesh and Enemy; the
            // scene cache's walk stops at the root, so each spawned enemy is one entry.
            GameObject body = new GameObject("Enable");
            body.transform.SetParent(prefab.transform, false);
            AddMesh(body, new Vector3(1f, 1.5f, 1f));
            body.AddComponent<Enemy>();
            prefab.AddComponent<EnemyParent>();

            EnemySetup setup = ScriptableObject.CreateInstance<EnemySetup>();
            setup.name = name;
            setup.spawnObjects.Add(MakeRef(path));
            return setup;
        }

        private static void SpawnEnemy(EnemyDirector director, string path, Vector3 position)
        {
            // The clone's root carries EnemyParent, which is marked spawned and handed to the
            // director's FirstSpawnPointAdd.
            GameObject enemy = Object.Instantiate(Resources.Load<GameObject>(path), position, Quaternion.identity);
            EnemyParent parent = enemy.GetComponent<EnemyParent>();
            parent.Spawned = true;
            director.FirstSpawnPointAdd(parent);
        }

        private void BuildItems()
        {
            StatsManager stats = StatsManager.instance;
            // Each pair is the asset name and the shown label, e.g. 'Item Grenade' becomes label
            // 'Grenade' with description 'Shop item grenade.'.
            foreach ((string name, string label) in new[] { ("Item Grenade", "Grenade"), ("Item Health Pack Small", "Small Health Pack"), ("Item Drone Battery", "Battery Drone") })
            {
                string path = "Items/" + name;
                GameObject prefab = MakePrefab(path);
                AddMesh(prefab, new Vector3(0.3f, 0.3f, 0.3f));
                prefab.AddComponent<PhysGrabObject>();
                Item item = ScriptableObject.CreateInstance<Item>();
                item.name = name;
                item.itemName = label;
                item.description = "Shop item " + label.ToLowerInvariant() + ".";
                item.prefab = MakeRef(path);
                // Keyed by asset name, so a repeated name would replace the earlier item.
                stats.itemDictionary[name] = item;
            }
        }

        private void BuildValuables()
        {
            LevelValuables manor = ScriptableObject.CreateInstance<LevelValuables>();
            manor.name = "Valuables - Manor";
            // Manor valuables at 120, 400 and 900 in the tiny, small and medium lists.
            manor.tiny.Add(MakeValuablePrefab("Valuables/Valuable Goblet", 120));
            manor.small.Add(MakeValuablePrefab("Valuables/Valuable Vase", 400));
            manor.medium.Add(MakeValuablePrefab("Valuables/Valuable Clock", 900));
            RunLevels[0].ValuablePresets.Add(manor);

            LevelValuables academy = ScriptableObject.CreateInstance<LevelValuables>();
            academy.name = "Valuables - Academy";
            // A different path from the manor vase, so this is a separate prefab even though both
            // are named 'Valuable Vase'.
            academy.small.Add(MakeValuablePrefab("Valuables/Academy/Valuable Vase", 450));
            academy.big.Add(MakeValuablePrefab("Valuables/Valuable Globe", 2200));
            // The same goblet prefab is listed under both levels; the catalog shows it once.
            academy.tiny.Add(MakeRef("Valuables/Valuable Goblet"));
            RunLevels[1].ValuablePresets.Add(academy);

            AssetManager assets = Singleton<AssetManager>("Asset Manager");
            // Enemy valuables are kept as GameObjects rather than PrefabRefs, worth 300, 700 and
            // 1500.
            assets.enemyValuableSmall = MakeValuablePrefabObject("Valuables/Enemy Valuable Small", 300);
            assets.enemyValuableMedium = MakeValuablePrefabObject("Valuables/Enemy Valuable Medium", 700);
            assets.enemyValuableBig = MakeValuablePrefabObject("Valuables/Enemy Valuable Big", 1500);

            ValuableDirector valuableDirector = Singleton<ValuableDirector>("Valuable Director");
            foreach (SemiFunc.Rarity rarity in new[] { SemiFunc.Rarity.Common, SemiFunc.Rarity.Rare, SemiFunc.Rarity.UltraRare, SemiFunc.Rarity.Legendary })
            {
                // One prefab per rarity, worth 0, with the rarity name in the path, e.g.
                // 'Valuables/Cosmetic World Object Rare'.
                string path = "Valuables/Cosmetic World Object " + rarity;
                MakeValuablePrefabObject(path, 0);
                valuableDirector.cosmeticWorldObjectSetups.Add(new ValuableDirector.CosmeticWorldObjectSetup { prefab = MakeRef(path), rarity = rarity });
            }

            int index = 0;
            foreach (string path in new[] { "Valuables/Valuable Goblet", "Valuables/Valuable Vase", "Valuables/Valuable Clock" })
            {
                // The three manor valuables are placed in a row along x, at 8, 12 and 16, at
                // height 0.5 and z 14.
                GameObject valuable = Object.Instantiate(Resources.Load<GameObject>(path), new Vector3(8f + index * 4f, 0.5f, 14f), Quaternion.identity);
                Valuables.Add(valuable.GetComponent<ValuableObject>());
                index++;
            }
        }

        private static PrefabRef MakeValuablePrefab(string path, int value)
        {
            // The prefab is registered for its side effect; only the reference is returned.
            MakeValuablePrefabObject(path, value);
            return MakeRef(path);
        }

        private static GameObject MakeValuablePrefabObject(string path, int value)
        {
            GameObject prefab = MakePrefab(path);
            AddMesh(prefab, new Vector3(0.5f, 0.5f, 0.5f));
            // The ValuableObject's physGrabObject is the grab component added just before it on
            // the same prefab.
            PhysGrabObject grab = prefab.AddComponent<PhysGrabObject>();
            ValuableObject valuable = prefab.AddComponent<ValuableObject>();
            valuable.dollarValueOriginal = value;
            valuable.physGrabObject = grab;
            return prefab;
        }

        private void BuildRound()
        {
            Vector3[] pointPositions = { new Vector3(2f, 0f, 4f), new Vector3(6f, 0f, 8f), new Vector3(-4f, 0f, 10f), new Vector3(10f, 0f, 18f) };
            for (int index = 0; index < pointPositions.Length; index++)
            {
                LevelPoint point = new GameObject("Level Point " + (index + 1)).AddComponent<LevelPoint>();
                point.transform.position = pointPositions[index];
                LevelPoints.Add(point);
            }
            // Links are added on both ends, making the chain 1-2-3-4 in which the middle points
            // have two neighbours and the ends one; the overlay draws each doubled link once.
            for (int index = 1; index < LevelPoints.Count; index++)
            {
                LevelPoints[index - 1].ConnectedPoints.Add(LevelPoints[index]);
                LevelPoints[index].ConnectedPoints.Add(LevelPoints[index - 1]);
            }

            Singleton<TruckSafetySpawnPoint>("Truck Safety Spawn").transform.position = new Vector3(0f, 0f, -10f);

            RoundDirector round = Singleton<RoundDirector>("Round Director");
            // Each extraction point gets a flat 3 by 0.2 by 3 mesh, and its GameObject, not the
            // component, goes into the round director's list.
            foreach ((string name, Vector3 position) in new[] { ("Extraction Point A", new Vector3(5f, 0f, 12f)), ("Extraction Point B", new Vector3(-20f, 0f, 30f)) })
            {
                GameObject pointObject = new GameObject(name);
                pointObject.transform.position = position;
                AddMesh(pointObject, new Vector3(3f, 0.2f, 3f));
                ExtractionPoint extraction = pointObject.AddComponent<ExtractionPoint>();
                ExtractionPoints.Add(extraction);
                round.extractionPointList.Add(pointObject);
            }
        }

        private void BuildProps()
        {
            Crate = new GameObject("Crate");
            Crate.transform.position = new Vector3(1f, 0.5f, 6f);
            AddMesh(Crate, Vector3.one);
            // The crate has a mesh and a collider, so the scene cache lists it as a Mesh that can
            // be copied and deleted.
            Crate.AddComponent<BoxCollider>();

            GameObject lamp = new GameObject("Street Lamp");
            lamp.transform.position = new Vector3(-2f, 0f, 7f);
            // The lamp itself has no mesh, so the scene walk passes over it and lists the bulb as
            // 'Street Lamp/Bulb'.
            GameObject bulb = new GameObject("Bulb");
            bulb.transform.SetParent(lamp.transform, false);
            bulb.transform.localPosition = new Vector3(0f, 3f, 0f);
            AddMesh(bulb, new Vector3(0.4f, 0.4f, 0.4f));

            GameObject barrier = new GameObject("Invisible Barrier");
            barrier.transform.position = new Vector3(0f, 1f, 20f);
            // A collider with no mesh: listed as a Collider, and it cannot be copied because it
            // has no MeshRenderer.
            barrier.AddComponent<BoxCollider>().size = new Vector3(10f, 2f, 0.5f);

            NetworkDoor = new GameObject("Vault Door");
            NetworkDoor.transform.position = new Vector3(4f, 1f, 16f);
            AddMesh(NetworkDoor, new Vector3(2f, 2.5f, 0.3f));
            NetworkDoor.AddComponent<BoxCollider>();
            // The PhotonView makes the door a Network object, so the overlay refuses to delete it.
            NetworkDoor.AddComponent<PhotonView>();
        }

        private static void AddMesh(GameObject target, Vector3 size)
        {
            // Only the mesh's name and bounds are set; the bounds size is what the overlay boxes
            // and labels.
            Mesh mesh = new Mesh { name = target.name + " Mesh", bounds = new Bounds(Vector3.zero, size) };
            target.AddComponent<MeshFilter>().sharedMesh = mesh;
            // Each object gets its own new Standard material named after it.
            target.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = target.name + " Material" };
        }

        /// <summary>
        /// The state of the world, one fact a line.
        /// </summary>
        public string Describe()
        {
            StringBuilder text = new StringBuilder();
            // Read from RunManager.instance rather than the Run field; the implicit bool check
            // prints 'none' if there is no run or no current level.
            RunManager run = RunManager.instance;
            text.AppendLine("level: " + (run && run.levelCurrent ? run.levelCurrent.name : "none"));
            // The implicit bool test drops players that are null or, under Unity's rules,
            // destroyed.
            foreach (PlayerAvatar player in new[] { LocalPlayer, DeadPlayer, HealthyPlayer }.Where(p => p))
            {
                // E.g. 'player X: 40/100 HP', with ', dead' and ', god mode' added when set.
                text.AppendLine($"player {player.playerName}: {player.playerHealth.health}/{player.playerHealth.maxHealth} HP{(player.deadSet ? ", dead" : string.Empty)}{(player.playerHealth.godMode ? ", god mode" : string.Empty)}");
            }
            if (Controller)
            {
                text.AppendLine($"energy: {Controller.EnergyCurrent:0}/{Controller.EnergyStart:0}");
            }
            // Found by searching the scene, sorted by instance id, so enemies spawned or removed
            // later show up here too.
            foreach (EnemyParent enemy in Object.FindObjectsByType<EnemyParent>(FindObjectsSortMode.InstanceID))
            {
                text.AppendLine($"enemy {enemy.name}: {(enemy.Spawned ? "spawned" : "despawned")} at {enemy.transform.position}");
            }
            foreach (ValuableObject valuable in Object.FindObjectsByType<ValuableObject>(FindObjectsSortMode.InstanceID))
            {
                text.AppendLine($"valuable {valuable.name} at {valuable.transform.position}");
            }
            text.AppendLine("cash: " + SemiFunc.DollarGetString(SemiFunc.StatGetRunCurrency()));
            if (MetaManager.instance)
            {
                // Each stored int is cast back to its rarity name.
                text.AppendLine("tokens: [" + string.Join(", ", MetaManager.instance.cosmeticTokens.Select(t => ((SemiFunc.Rarity)t).ToString())) + "]");
            }
            foreach (ExtractionPoint point in ExtractionPoints.Where(p => p))
            {
                text.AppendLine($"extraction {point.name}: {point.currentState}");
            }
            if (Camera)
            {
                text.AppendLine($"camera: {Camera.transform.position} facing {Camera.transform.forward}");
            }
            // Names of the active scene's root objects, in the order the scene returns them.
            text.AppendLine("scene: " + string.Join(", ", UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects().Select(g => g.name)));
            // TrimEnd drops the last line break, so the world instruction prints no empty final
            // line.
            return text.ToString().TrimEnd();
        }
    }
}
