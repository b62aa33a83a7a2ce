using UnityEngine;
using Xunit;

public class LevelTests {

	[Fact]
	public void PlayingALevelTakesThePassengerHomeAndCompletesIt() {
		using var world = new World();
		world.StandardLevel();
		world.PlayIntro();
		var completed = 0;
		world.simulator.onComplete.AddListener(() => completed++);
		Assert.True(world.simulator.StartSimulation());
		Assert.True(World.RunUntil(() => world.simulator.Complete));
		Assert.Equal(1, completed);
		var passenger = world.level.GetPieces<Passenger>()[0];
		Assert.Equal(new Vector2i(3, 1), passenger.position);
		Assert.False(world.level.GetPieces<Door>().Find(d => d.Type == DoorType.OuterExit).IsOpen());
		Assert.Equal(new Vector2i(9, 0), world.level.GetPieces<Locomotive>()[0].position);
	}
}
