// The start: does the part of BepInEx (and of the game) that loads this plugin, and no more.
// BepInEx's config folder is pointed at a folder of this program's own; the plugin's object is
// created, so Main.Awake runs; the game then collects content-pack providers and language folders.
// The mod's asset bundle is not here, so no content is loaded.
using System;
using Console = System.Console;
using System.IO;
using System.Linq;
using BepInEx;
using MonoMod.RuntimeDetour;
using Language = RoR2.Language;
using RoR2.ContentManagement;
using UnityEngine;

Paths.ConfigPath = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
var plugin = new GameObject("Magrider").AddComponent<Magrider.Main>();

var providers = ContentManager.CollectContentPackProviders();
var languageFolders = Language.CollectLanguageRootFolders();

Console.WriteLine();
Console.WriteLine($"Config file: {plugin.Config.ConfigFilePath}");
Console.WriteLine(File.ReadAllText(plugin.Config.ConfigFilePath));
Console.WriteLine("Hooks applied:");
foreach(var hook in ILHook.applied) Console.WriteLine($"  IL  {hook.target.DeclaringType.Name}.{hook.target.Name}");
foreach(var hook in Hook.applied) Console.WriteLine($"  On  {hook.target.DeclaringType.Name}.{hook.target.Name}");
Console.WriteLine($"Content-pack providers: {string.Join(", ", providers.Select(p => p.identifier))}");
Console.WriteLine($"Language folders: {string.Join(", ", languageFolders)}");
