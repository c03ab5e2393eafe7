/*
 * Switches the goal particles to their finished state: the dust stops, the main light hides and
 * the hiding light is switched on.
 */
using UnityEngine;

public class GoalEffect : MonoBehaviour {
	public ParticleSystem LightParticle;
	public ParticleSystem LightHideParticle;
	public ParticleSystem DustParticle;

	public void Finish(){
		this.DustParticle.Stop();
		this.LightParticle.gameObject.SetActive(false);
		this.LightHideParticle.gameObject.SetActive(true);
	}
}
