/*
 * Draws a textured quad that fills the main camera's view and cross-fades between background
 * textures. InitRenderer builds the quad and a per-renderer material in Start. ChangeBackground
 * passes the new and previous textures to the shader as _MainTex and _SubTex and restarts a
 * one-second timer. Update counts that timer down, sends _Grad to the shader and raises
 * BackgroundColorChanged every frame of the fade. Evaluate samples the same textures on the CPU so
 * other code can read the blended color at a vertical position, and ResetTransform sizes the quad
 * to the camera view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Background : MonoBehaviour
{
	#region Variables
	public Material mat;

	public Texture2D texture;

	public Texture2D prevTexture;
	#endregion

	#region Event Delegate
	public Action BackgroundColorChanged;
	#endregion

	#region Private
	/// <summary>
	/// Length of the cross-fade in seconds; animTime counts down from this to zero.
	/// </summary>
	private readonly static float animTimeMax = 1.0f;

	private float animTime = 0.0f;

	private Mesh mesh;
	private MeshFilter mf;
	private Material material;
	#endregion

	#region Function
	void Start()
	{
		// ChangeBackground needs the material assigned in InitRenderer, so it cannot run before
		// this.
		InitRenderer();

		if (BackgroundColorChanged != null)
		{
			BackgroundColorChanged();
		}
	}

	private void InitRenderer()
	{
		mesh = CreateMesh();
		mf = gameObject.AddComponent<MeshFilter>();
		mf.mesh = mesh;
		MeshRenderer rd = gameObject.AddComponent<MeshRenderer>();
		rd.sharedMaterial = mat;
		rd.receiveShadows = false;
		rd.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
		// Reading material gives this renderer its own instance, so the SetTexture and SetFloat
		// calls leave the shared mat asset unchanged.
		material = rd.material;
	}

	public void ChangeBackground(Texture2D newTexture)
	{
		prevTexture = texture;
		texture = newTexture;

		material.SetTexture("_MainTex", texture);
		material.SetTexture("_SubTex", prevTexture);

		if (prevTexture == null)
		{
			// Restarts the fade: Update then lowers _Grad from 1 toward 0 as animTime runs down.
			material.SetFloat("_Grad", 1.0f);
			animTime = animTimeMax;
		}
		else
		{
			material.SetFloat("_Grad", 1.0f);
			animTime = animTimeMax;
		}
	}

	public void Update()
	{
		if (animTime > 0.0f)
		{
			animTime -= Time.deltaTime;
			if (animTime <= 0.0f)
			{
				prevTexture = null;
				// Fade finished; _Grad is set to exactly 0 rather than a small leftover ratio.
				material.SetFloat("_Grad", 0.0f);
			}
			else
			{
				material.SetFloat("_Grad", animTime / animTimeMax);
			}

			if (BackgroundColorChanged != null)
			{
				BackgroundColorChanged();
			}
		}
	}

	public Color Evaluate(float yPos)
	{
		if (texture == null)
		{
			return Color.black;
		}

		if (animTime > 0.0f)
		{
			Color prevCol = Color.black;
			if (prevTexture != null)
			{
				// Rows are flipped so that low yPos reads high rows: with a height of 256 and yPos
				// 0.25, the row is (1 - 0.25) * 256 = 192.
				prevCol = prevTexture.GetPixel(0, (int)((1.0f - yPos) * texture.height));
			}
			Color color = texture.GetPixel(0, (int)((1.0f - yPos) * texture.height));

			// The weight on the new texture rises from 0 to 1 during the fade: with animTime at
			// 0.75 of 1.0, param is 0.25, giving 75% previous color and 25% new color.
			float param = Mathf.Clamp01(1.0f - animTime / animTimeMax);
			float oneMinusParam = 1.0f - param;
			return new Color(prevCol.r * oneMinusParam + color.r * param,
							prevCol.g * oneMinusParam + color.g * param,
							prevCol.b * oneMinusParam + color.b * param);
		}
		else
		{
			return texture.GetPixel(0, (int)((1.0f - yPos) * texture.height));
		}
	}

	public void ResetTransform()
	{
		Camera cam = Camera.main;
		float camDistToOrigin = Vector3.Distance(cam.transform.position, Vector3.zero);
		float dist = camDistToOrigin + 5.0f;

		//카메라에서 레이캐스트할 평면을 만들어줌.
		Vector3 point = cam.transform.position + cam.transform.forward * dist;
		Vector3 normal = -cam.transform.forward;

		Plane plane = new Plane(normal, point);

		// Viewport (0,0), (1,0) and (0,1) are the bottom-left, bottom-right and top-left corners,
		// so the distances below give the view's full width and height on the plane.
		Ray rayCenter = cam.ViewportPointToRay(new Vector3(0.0f, 0.0f, 0.0f));
		Ray rayRight = cam.ViewportPointToRay(new Vector3(1.0f, 0.0f, 0.0f));
		Ray rayTop = cam.ViewportPointToRay(new Vector3(0.0f, 1.0f, 0.0f));

		float centerDist, rightDist, topDist;

		// If any ray misses the plane, the transform stays unchanged.
		if (!plane.Raycast(rayCenter, out centerDist))
		{
			Debug.LogError("raycast error");
			return;
		}

		if (!plane.Raycast(rayRight, out rightDist))
		{
			Debug.LogError("raycast error");
			return;
		}

		if (!plane.Raycast(rayTop, out topDist))
		{
			Debug.LogError("raycast error");
			return;
		}

		Vector3 centerPos = rayCenter.GetPoint(centerDist);
		Vector3 rightPos = rayRight.GetPoint(rightDist);
		Vector3 topPos = rayTop.GetPoint(topDist);

		float horiz = Vector3.Distance(centerPos, rightPos);
		float verti = Vector3.Distance(centerPos, topPos);

		transform.position = point;
		transform.rotation = Quaternion.LookRotation(normal, Vector3.up);
		// The quad from CreateMesh is 1 x 1, so scaling it by the measured width and height makes
		// it fill the view.
		transform.localScale = new Vector3(horiz, verti, 1.0f);
	}

	/// <summary>
	/// Builds a unit quad centered on the origin in the XY plane, with UVs from (0,0) to (1,1), as
	/// two triangles sharing the 0-2 diagonal.
	/// </summary>
	private Mesh CreateMesh()
	{
		List<Vector3> vertList = new List<Vector3>();
		List<Vector2> uvList = new List<Vector2>();
		List<int> indexList = new List<int>();

		vertList.Add(new Vector3(-0.5f, -0.5f, +0.0f));
		vertList.Add(new Vector3(+0.5f, -0.5f, +0.0f));
		vertList.Add(new Vector3(+0.5f, +0.5f, +0.0f));
		vertList.Add(new Vector3(-0.5f, +0.5f, +0.0f));
		uvList.Add(new Vector2(0.0f, 0.0f));
		uvList.Add(new Vector2(1.0f, 0.0f));
		uvList.Add(new Vector2(1.0f, 1.0f));
		uvList.Add(new Vector2(0.0f, 1.0f));

		indexList.Add(0);
		indexList.Add(1);
		indexList.Add(2);
		indexList.Add(0);
		indexList.Add(2);
		indexList.Add(3);

		Mesh mesh = new Mesh();
		mesh.vertices = vertList.ToArray();
		mesh.uv = uvList.ToArray();
		mesh.triangles = indexList.ToArray();

		mesh.RecalculateBounds();

		return mesh;
	}
	#endregion
}
