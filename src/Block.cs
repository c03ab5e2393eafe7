/*
 * Models one sliding block as a set of grid cells from its BlockData plus an accumulated offset,
 * Moved, and keeps its scene object in step with that grid state. Init must run first: it sets up
 * the axis, a trigger collider and a kinematic rigidbody, so contact with other blocks raises
 * OnTriggerEnter. Move changes only the grid offset, and ResetTransform or TweenPosition then
 * brings the transform to the new resting spot. Contact from a dragged or already wobbling block
 * starts a short wobble that records hitPos, hitDir and hitPower, so the push passes on to further
 * neighbours. HintShine and StopShine turn a pulsing glow on and off, and Update drives it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Block : MonoBehaviour
{
	public static readonly float blockModelScaleFactor = 2.5f;

	BlockData data;
	/// <summary>
	/// Grid offset added to every stored cell; zero after Init, summed by Move.
	/// </summary>
	public Int3 Moved { get; private set; }
	public int Index { get; private set; }
	public Color color { get; private set; }
	public bool IsTarget { get { return data.isTarget; } }
	/// <summary>
	/// Step between the first two cells, made non-negative in Init; for example cells
	/// (2,0,1),(1,0,1) give (-1,0,0), flipped to (1,0,0). Init needs at least two positions.
	/// </summary>
	public Int3 Direction { get; private set; }
	GameObject meshObj;
	public int Length { get { return data.positions.Count; } }
	public bool Selected { get; set; }
	public bool TweenNow { get; private set; }
	public GameObject MeshObj { get { return meshObj; } }

	/// <summary>
	/// Raised by every Tween and Tween2 start; a running tween saves its own value and quits when a
	/// newer tween has raised it.
	/// </summary>
	int tweenIdx = 0;

	// Hint관련
	bool shine = false;
	/// <summary>
	/// Defaults only; HintShine replaces both bounds with offsets from the material's own emission.
	/// </summary>
	Color emissionMin = new Color(0.05f, 0.05f, 0.05f);
	Color emissionMax = new Color(0.1f, 0.1f, 0.1f);
	bool shineColor = false;
	Color shineColorMin = Color.white;
	Color shineColorMax = Color.white;
	float shinePeriod = 1.0f;
	float shineTime = 0.0f;
	MeshRenderer shineRenderer = null;
	Material sharedMaterial;

	public void Init(int index, BlockData data, GameObject meshObj)
	{
		this.meshObj = meshObj;
		this.data = data;
		Index = index;
		Moved = Int3.Zero;

		//direction
		Direction = data.positions[1] - data.positions[0];
		if (Direction.x < 0 || Direction.y < 0 || Direction.z < 0)
		{
			Direction = -Direction;
		}

		// collider
		BoxCollider collider = GetComponent<BoxCollider>();
		if (collider == null)
		{
			collider = gameObject.AddComponent<BoxCollider>();
		}
		collider.isTrigger = true;
		// Stretches the unit box along the axis, so three cells along x give (1,1,1)+(1,0,0)*2 =
		// (3,1,1) in local units.
		collider.size = Vector3.one + Direction.ToVec3() * (data.positions.Count - 1);

		// rigidbody
		Rigidbody rigid = GetComponent<Rigidbody>();
		if (rigid == null)
		{
			rigid = gameObject.AddComponent<Rigidbody>();
		}
		rigid.useGravity = false;
		// Kinematic and gravity-free, so the rigidbody lets trigger events fire without physics
		// moving the block.
		rigid.isKinematic = true;
		rigid.drag = 1;

		// tag, layer
		gameObject.tag = "Block";
		gameObject.layer = LayerMask.NameToLayer("Block");

		if (meshObj)
		{
			meshObj.tag = "Block";
			meshObj.layer = LayerMask.NameToLayer("Block");
		}

		Selected = false;
		TweenNow = false;
	}

	/// <summary>
	/// Builds a new list on each call, with every stored cell shifted by Moved.
	/// </summary>
	public List<Int3> GetPositions()
	{
		List<Int3> poss = new List<Int3>();
		for (int i = 0; i < data.positions.Count; i++)
		{
			poss.Add(Moved + data.positions[i]);
		}
		return poss;
	}

	/// <summary>
	/// Changes grid state only; the transform keeps its place until TweenPosition or ResetTransform
	/// runs.
	/// </summary>
	public void Move(Int3 moved)
	{
		Moved += moved;
	}

	/// <summary>
	/// Midpoint of the world positions of the first and last cells, which is the centre of a
	/// straight block.
	/// </summary>
	public Vector3 GetWorldPosition(Int3 stageSize, float blockScale)
	{
		return (BlockHelper.blockPosToWorldPos(stageSize, data.positions[0] + Moved, blockScale) + BlockHelper.blockPosToWorldPos(stageSize, data.positions[data.positions.Count - 1] + Moved, blockScale)) / 2;
	}

	public void ResetTransform(Int3 stageSize, float blockScale, float margin)
	{
		// Absolute span from the first to the last cell, for example (2,0,0) for three cells along
		// x; the model's +Z is turned onto it.
		Vector3 pos = Int3.Abs(data.positions[data.positions.Count - 1] - data.positions[0]).ToVec3();
		Quaternion rot = Quaternion.FromToRotation(new Vector3(0, 0, 1), pos) * meshObj.transform.rotation;

		Vector3 scale = meshObj.transform.localScale * blockModelScaleFactor;

		if (!IsTarget)
		{
			// Non-target blocks get a random roll of 0, 90, 180 or 270 degrees about their axis,
			// then a random 0 or 180 degree flip about a perpendicular axis.
			rot = Quaternion.AngleAxis(UnityEngine.Random.Range(0, 4) * 90, pos) * rot;
			// Cycling the components turns a one-axis span into a perpendicular one: (2,0,0)
			// becomes (0,2,0).
			Vector3 newPos = new Vector3(pos.z, pos.x, pos.y);
			rot = Quaternion.AngleAxis(UnityEngine.Random.Range(0, 2) * 180, newPos) * rot;
		}

		meshObj.transform.localPosition = Vector3.zero;
		meshObj.transform.localRotation = rot;
		meshObj.transform.localScale = scale;

		// Stored rest position; HitByBlock wobbles around it.
		TrPosition = GetWorldPosition(stageSize, blockScale);

		gameObject.transform.localPosition = TrPosition;
		gameObject.transform.localRotation = Quaternion.identity;
		// Margin shrinks the block inside its cell: margin 0.1 with blockScale 1 gives 0.9.
		gameObject.transform.localScale = Vector3.one * (1 - margin) * blockScale;
	}

	private Vector3 TrPosition { get; set; }
	/// <summary>
	/// Recomputes the rest position from Moved and animates from the current transform; with a
	/// curve it uses Tween2, otherwise the eased Tween.
	/// </summary>
	public void TweenPosition(Int3 stageSize, float blockScale, float margin, AnimationCurve curve = null, bool playSound = true)
	{
		Vector3 position = (BlockHelper.blockPosToWorldPos(stageSize, data.positions[0] + Moved, blockScale) + BlockHelper.blockPosToWorldPos(stageSize, data.positions[data.positions.Count - 1] + Moved, blockScale)) / 2;
		TrPosition = position;

		Vector3 positionNow = transform.localPosition;

		if (curve != null)
		{
			StartCoroutine(Tween2(positionNow, position, curve, playSound));
		}
		else
		{
			StartCoroutine(Tween(positionNow, position));
		}
	}

	/// <summary>
	/// Blends start and target by the curve's value, running until the time of the last key; values
	/// above 1 overshoot the target.
	/// </summary>
	IEnumerator Tween2(Vector3 startPosition, Vector3 targetPosition, AnimationCurve curve, bool playSound)
	{
		tweenIdx++;
		int tweenIdxNow = tweenIdx;

		float time = 0f;
		float timeMax = curve.keys[curve.keys.Length - 1].time;

		while (time < timeMax)
		{
			if (tweenIdx != tweenIdxNow)
			{
				yield break;
			}

			time += Time.deltaTime;

			// Leaves the loop without drawing this frame; the snap after the loop places the block
			// on the target.
			if (time > timeMax)
			{
				break;
			}

			float value = curve.Evaluate(time);
			Vector3 position = value * targetPosition + (1 - value) * startPosition;
			gameObject.transform.localPosition = position;
			yield return null;
		}

		// The sound plays only if this tween was not cancelled by a newer one.
		if(playSound)
		{
			AudioManager.Instance.PlayBlockBlockSound(Vector3.zero, 0.4f);
		}

		gameObject.transform.localPosition = targetPosition;
	}

	/// <summary>
	/// Speed is remain*2+1 units per second, so the block slows near the end: with 2 units left it
	/// moves 5 units per second.
	/// </summary>
	IEnumerator<UnityEngine.Object> Tween(Vector3 positionNow, Vector3 targetPosition)
	{
		tweenIdx++;
		int tweenIdxNow = tweenIdx;
		Vector3 delta = targetPosition - positionNow;
		float remain = delta.magnitude;
		Vector3 dir = delta.normalized;

		while (remain > 0)
		{
			// Yields first, so nothing moves in the frame that started the tween.
			yield return null;

			if (tweenIdx != tweenIdxNow)
			{
				yield break;
			}

			float v = remain * 2 + 1;
			float now = v * Time.deltaTime;

			// Snaps once this frame's step would reach or pass the target.
			if (now >= remain)
			{
				break;
			}

			remain -= now;
			gameObject.transform.localPosition += dir * now;
		}

		gameObject.transform.localPosition = targetPosition;
	}

	public void OnTriggerEnter(Collider c)
	{
		Block other = c.GetComponent<Block>();

		// A dragged block is never wobbled by others.
		if (Selected)
		{
			return;
		}

		if (other)
		{
			if ((other.Selected || other.TweenNow))
			{
				// Push axis and source cell: a dragged block gives its own axis and first cell; a
				// wobbling block gives its recorded hit.
				Int3 dir = other.Selected ? other.Direction : Int3.Abs(other.hitDir);
				Int3 pos = other.Selected ? other.GetPositions()[0] : other.hitPos;
				// Zeroes the push axis, so the struck cell is the one matching on the other two
				// axes: dir (1,0,0) and pos (3,2,1) give (0,2,1), which matches cell (5,2,1).
				Int3 minus = Int3.Scale(pos, Int3.One - dir);

				List<Int3> poss = GetPositions();
				int collideIdx = -1;

				for (int i = 0; i < poss.Count; i++)
				{
					if (Int3.Scale(poss[i], Int3.One - dir) == minus)
					{
						collideIdx = i;
						break;
					}
				}

				if (collideIdx < 0)
				{
					Debug.Log("can't find collide idx");
					return;
				}

				// Checked only after the struck cell is found; a block already wobbling ignores
				// further hits.
				if (TweenNow)
				{
					return;
				}

				Int3 moved = Int3.Zero;
				if (other.TweenNow)
				{
					moved = other.hitDir;
				}
				else
				{
					// Pushes away from the dragged block: d1=3 and d2=5 put this cell ahead, so
					// moved is +dir.
					int d1 = Int3.Dot(pos, dir);
					int d2 = Int3.Dot(poss[collideIdx], dir);

					moved = d2 < d1 ? -dir : dir;
				}

				// Direct hits use drag speed clamped to 0..1.5, and each passed-on hit takes a
				// third, so 1.5 becomes 0.5, then about 0.17.
				float power = other.Selected ? Mathf.Clamp(GamePlayer.BlockSpeed, 0.0f, 1.5f) : other.hitPower / 3.0f;

				Vector3 deltaPosition = moved.ToVec3() * GamePlayer.BlockScale * 0.06f * power;
				// Lever arm is length/2 - 0.5 - collideIdx: for three cells the arms are 1, 0 and
				// -1, so a hit on the middle cell does not tilt the block.
				Vector3 deltaRotation = Vector3.Cross(moved.ToVec3(), Direction.ToVec3()) * (((float)data.positions.Count / 2.0f) - 0.5f - collideIdx) * 5.0f * power;

				// Set before the wobble starts, so blocks touched during it treat this one as a
				// source and the push passes on.
				TweenNow = true;

				hitPos = poss[collideIdx];
				hitDir = moved;
				hitPower = power;

				if (other.Selected)
				{
					AudioManager.Instance.PlayBlockBlockSound(transform.position, hitPower);
				}

				StartCoroutine(HitByBlock(deltaPosition, deltaRotation));
			}
		}
	}

	public Int3 hitPos { get; private set; }
	public Int3 hitDir { get; private set; }
	public float hitPower { get; private set; }
	/// <summary>
	/// Moves out to the offset in 0.02 s and back in 0.1 s around TrPosition and identity rotation,
	/// then waits 0.06 s before clearing TweenNow.
	/// </summary>
	IEnumerator<object> HitByBlock(Vector3 deltaPosition, Vector3 deltaRotationEuler)
	{
		Vector3 origPos = TrPosition;
		Quaternion origRot = Quaternion.identity;

		float upTime = 0.02f;
		float downTime = 0.1f;

		float time = 0;

		while (true)
		{
			time += Time.deltaTime;

			if (time > upTime)
			{
				break;
			}

			Vector3 posNow = origPos + deltaPosition * time / upTime;
			Quaternion rotNow = Quaternion.Euler(deltaRotationEuler * time / upTime) * origRot;

			transform.localPosition = posNow;
			transform.localRotation = rotNow;

			yield return null;
		}

		// Carries the time past upTime into the return phase.
		time -= upTime;

		transform.localPosition = origPos + deltaPosition;
		transform.localRotation = Quaternion.Euler(deltaRotationEuler) * origRot;

		while (true)
		{
			if (time > downTime)
			{
				break;
			}

			Vector3 posNow = origPos + deltaPosition * (downTime - time) / downTime;
			Quaternion rotNow = Quaternion.Euler(deltaRotationEuler * (downTime - time) / downTime) * origRot;

			transform.localPosition = posNow;
			transform.localRotation = rotNow;

			yield return null;

			time += Time.deltaTime;
		}

		transform.localPosition = origPos;
		transform.localRotation = origRot;

		yield return new WaitForSeconds(0.06f);
		TweenNow = false;
	}

	/// <summary>
	/// Does nothing if a glow is already on or the mesh has no MeshRenderer; keeps the shared
	/// material so StopShine can put it back. Target blocks pulse base colour, others pulse
	/// emission.
	/// </summary>
	public void HintShine()
	{
		if(shine)
		{
			return;
		}

		MeshRenderer meshRenderer = meshObj.GetComponent<MeshRenderer>();
		if(meshRenderer)
		{
			shineRenderer = meshRenderer;

			// 해당 블록에 할당된 material 캐시
			sharedMaterial = meshRenderer.sharedMaterial;

			Color originalEmission = meshRenderer.material.GetColor("_EmissionColor");

			emissionMin = originalEmission + new Color(0.05f, 0.05f, 0.05f);
			emissionMax = originalEmission + new Color(0.10f, 0.10f, 0.10f);

			if(IsTarget)
			{
				shineColor = true;
				shineColorMin = new Color(0.5f, 0.5f, 0.5f);
				shineColorMax = new Color(1.0f, 1.0f, 1.0f);
			}
			else
			{
				shineColor = false;
			}

			shineTime = 0.0f;
			shine = true;
		}
	}

	public void StopShine()
	{
		if (shine == false)
		{
			return;
		}

		if(shineRenderer != null)
		{
			// The per-renderer copy that the glow changed is destroyed and the shared material put back.
			Destroy(shineRenderer.material);
			shineRenderer.sharedMaterial = sharedMaterial;
			shineRenderer = null;
		}

		shine = false;
	}

	/// <summary>
	/// Triangle wave with a period of twice shinePeriod: t rises from 0 to 1 and then falls back,
	/// feeding MixColor weights 1-t and t. With shinePeriod 1, both 0.5 s and 1.5 s give t = 0.5.
	/// </summary>
	private void Update()
	{
		if (shine)
		{
			if(shineRenderer)
			{
				if (shineTime < shinePeriod)
				{
					float t = (shineTime) / shinePeriod;

					if (shineColor)
					{
						Color newColor = RushHourHelper.MixColor(shineColorMax, shineColorMin, 1.0f - t, t);
						shineRenderer.material.color = newColor;
					}
					else
					{
						Color newColor = RushHourHelper.MixColor(emissionMax, emissionMin, 1.0f - t, t);
						shineRenderer.material.SetColor("_EmissionColor", newColor);
					}
				}
				else if (shineTime < shinePeriod * 2.0f)
				{
					float t = 1.0f - (shineTime - shinePeriod) / shinePeriod;

					if (shineColor)
					{
						Color newColor = RushHourHelper.MixColor(shineColorMax, shineColorMin, 1.0f - t, t);
						shineRenderer.material.color = newColor;
					}
					else
					{
						Color newColor = RushHourHelper.MixColor(emissionMax, emissionMin, 1.0f - t, t);
						shineRenderer.material.SetColor("_EmissionColor", newColor);
					}
				}

				shineTime += Time.deltaTime;

				if (shineTime >= shinePeriod * 2.0f)
				{
					// Subtracts one full cycle and keeps the remainder, so the phase does not
					// drift.
					shineTime -= shinePeriod * 2.0f;
				}
			}
		}
	}
}
