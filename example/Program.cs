// The start: does the engine's part for the game's main scene and one level, plays the level and
// prints what happens until the level is left.
using System;
using System.IO;
using UnityEngine;

using var world = new World();
var controller = world.controller;
var left = false;
controller.onEnterLevel.AddListener(() => Say("level started"));
controller.onExitLevel.AddListener(() => { left = true; Say("level left"); });

world.StandardLevel();
var simulator = world.simulator;
simulator.onIntroComplete.AddListener(() => Say("intro over: the train waits at the inner entry"));
simulator.onStart.AddListener(() => Say("simulation started"));
simulator.onPassengerBoarded.AddListener((p, c) => Say($"{p.color} passenger boards at {p.position}"));
simulator.onPassengerAlighted.AddListener((p, h) => Say($"{p.color} passenger home at {h.position}"));
simulator.onComplete.AddListener(() => Say("level complete"));

world.Play();
World.RunUntil(() => simulator.Ready && Time.time > 0);
simulator.StartSimulation();
World.RunUntil(() => left && !controller.Transitioning, 60);
Say("level select shown");
Say("saved progress: " + File.ReadAllText(Path.Combine(Application.persistentDataPath, "profile_1")));

void Say(string what) => Console.WriteLine($"{Time.time,6:F2}s  {what}");
