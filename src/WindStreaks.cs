using UnityEngine;
using UniRx;

public class WindStreaks : MonoBehaviour {

	ParticleSystem system;

	void Awake() {
		system = GetComponent<ParticleSystem>();
	}

	/// <summary>
	/// Unlike DustParticles, streaks restart in every scene once the player teleports. Entering a
	/// scene only stops them.
	/// </summary>
	void Start() {
		Game.gameStream.EventsOfType<SystemEvent>()
			.Where(e => e.type == SystemEvent.EventType.SCENE_ACTIVATED)
			.Take(1)
			.Subscribe(e => {
				var main = system.main;
				// Prewarm, so the first scene opens with streaks already spread out.
				main.prewarm = true;
				system.Play();
			})
			.AddTo(this);

		Game.gameStream.EventsOfType<SceneEvent>()
			.Where(e => e.type == SceneEvent.EventType.Entered)
			.Subscribe(e => {
			system.Stop();
			}).AddTo(this);

			Game.gameStream.EventsOfType<SceneEvent>()
				.Where(e => e.type == SceneEvent.EventType.Exited)
				.Subscribe(e => {
					// wait for player to move before starting to play again
					// to prevent particles from pushing on the player as it goes to the new scene
					Game.gameStream.EventsOfType<PlayerEvent>()
						.Where(e2 => e2.type == PlayerEvent.EventType.TELEPORTED)
						.Take(1)
						.Subscribe(e2 => {
							// Take(1) means only the first teleport after each exit restarts the
							// streaks.
							system.Play();
					});
				})
				.AddTo(this);
			}
}
