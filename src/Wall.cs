/*
 * Builds and animates the box that encloses a stage. Init reads the stage size and the target
 * block's exit, then builds a mesh of six gridded faces and a collider child. Init must run before
 * createWave or Update touch the vertex and wave lists. createWave queues Wave ripples, and Update
 * blends their per-vertex colours into the mesh each frame until they expire. CreateGoal places a
 * square marker on the exit face, CreateClearEffect spawns an effect there, and HideAnim shrinks
 * and fades the wall and marker before deactivating them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class Wall : MonoBehaviour{
	/// <summary>
	/// The alpha every vertex rests at; Update resets to it once no wave is left.
	/// </summary>
	public static readonly float defaultAlpha = 0.0f;

	Int3 size;
	Mesh mesh;

	public Material material;
	public Material goalMaterial;
	public GameObject goalEffectPrefab;
	public GameObject clearEffectPrefab;

	GameObject goalObj;
	GoalEffect goalEffect;
	Material goalMat;

	List<Color> colorList;
	List<Wave> waveList;

	public GameObject GoalObj{
		get{
			return this.goalObj;
		}
	}

	List<Vector3> vertexList;
	Int3 goalDir;
	Int3 goalPos;

	public AnimationCurve hideCurveSize;
	public AnimationCurve hideCurveAlpha;

	/// <summary>
	/// Finishes the goal particles at once, then runs the shrink-and-fade coroutine.
	/// </summary>
	public void HideAnim(){
		if (this.goalEffect) {
			this.goalEffect.Finish ();
		}
			
		StartCoroutine (HideAnimEnum ());
	}

	IEnumerator HideAnimEnum(){
		float time = 0;
		// Runs until the later of the two curves' last keys, so both curves need at least one key.
		// Scale and wall alpha follow the curves, while the goal marker fades linearly from 1
		// toward 0 over the same span.
		float timeMax = Mathf.Max (this.hideCurveSize.keys [this.hideCurveSize.length-1].time,
			this.hideCurveAlpha.keys [this.hideCurveAlpha.length-1].time);

		MeshRenderer mr = GetComponent<MeshRenderer> ();

		while (time <= timeMax) {
			time += Time.deltaTime;
			float alpha = this.hideCurveAlpha.Evaluate (time);
			float size = this.hideCurveSize.Evaluate (time);

			this.transform.localScale = Vector3.one * size;
			Color c = mr.material.color;
			c.a = alpha;

			if (this.goalMat) {
				Color gc = this.goalMat.color;
				gc.a = 1 - time / timeMax;
				this.goalMat.color = gc;
			}

			mr.material.color = c;

			yield return null;
		}

		// The marker is parented to the wall's parent, so it has to be turned off separately.
		if (this.goalObj) {
			this.goalObj.gameObject.SetActive (false);
		}
		this.gameObject.SetActive (false);
	}

	public void Init (StageData stageData) {
		this.size = stageData.size;
		this.goalDir = Int3.Zero;
		this.goalPos = -Int3.One;

		for (int i = 0; i < stageData.blocks.Count; i++) {
			if (stageData.blocks [i].isTarget) {
				BlockData bd = stageData.blocks [i];
				this.goalDir = bd.Direction;
				// The goal position zeroes the coordinate along the exit direction: direction
				// (1,0,0) and first cell (2,3,1) give (0,3,1). With several target blocks the last
				// one wins; with none, goalDir stays zero and CreateGoal does nothing.
				this.goalPos = Int3.Scale (Int3.One - this.goalDir, bd.positions [0]);
			}
		}

		CreateMesh ();
		CreateCollider ();

		this.waveList = new List<Wave> ();

		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
	}

	void Update(){
		if (this.waveList != null && this.waveList.Count > 0) {
			List<Wave> finishList = new List<Wave> ();
			for (int i = 0; i < this.waveList.Count; i++) {
				Wave w = this.waveList [i];
				// The first wave overwrites each vertex colour and later waves blend over it, so
				// colours never pile up across frames.
				w.Update (Time.deltaTime, ref this.colorList, i == 0);
				if (w.isOver ()) {
					finishList.Add (w);
				}
			}

			// Finished waves are removed after the loop so indices stay valid while it runs.
			for (int i = 0; i < finishList.Count; i++) {
				this.waveList.Remove (finishList [i]);
			}

			// When the last wave ends, the colours are reset and uploaded once more; later frames
			// skip the upload until a new wave arrives.
			if (this.waveList.Count == 0) {
				for (int i = 0; i < this.colorList.Count; i++) {
					this.colorList[i] = new Color (0, 0, 0, Wall.defaultAlpha);
				}
			}

			this.mesh.colors = this.colorList.ToArray ();
		}
	}

	/// <summary>
	/// Stores each vertex's distance from pos, so the wave front reaches nearer vertices first;
	/// isUniform makes every distance zero, so the whole wall lights at once.
	/// </summary>
	public void createWave(Vector3 pos, float power, Color color, bool isUniform = false){
		List<float> distList = new List<float> ();
		for (int i = 0; i < this.vertexList.Count; i++) {
			Vector3 v = this.vertexList [i];
			float dist = Vector3.Distance (v, pos);

			if (isUniform) {
				distList.Add (0);
			} else {
				distList.Add (dist);
			}
		}

		Wave wave = new Wave (distList, power, color);
		this.waveList.Add (wave);
	}

	void CreateMesh(){
		float blockScale = GamePlayer.BlockScale;
		// The origin is the centre of block (0,0,0) moved back half a block on each axis, which is
		// the box's minimum corner.
		Vector3 origin = BlockHelper.blockPosToWorldPos (this.size, Int3.Zero, GamePlayer.BlockScale) - Vector3.one * blockScale / 2;

		this.vertexList = new List<Vector3> ();
		List<Vector3> normalList = new List<Vector3> ();
		List<Vector2> uvList = new List<Vector2>();
		List<int> triangleList = new List<int>();
		this.colorList = new List<Color> ();

		//Create each Walls
		CreatePlane(origin, new Vector3(0, -1, 0), new Vector3(0, 0, blockScale), new Vector3(blockScale, 0, 0), 
			this.size.z, this.size.x, 
			ref this.vertexList, ref normalList, ref uvList, ref this.colorList, ref triangleList);
		// Opposite faces swap v1 and v2, which reverses the triangle winding relative to the face
		// built before them.
		CreatePlane(origin + new Vector3(0, this.size.y * blockScale, 0), new Vector3(0, 1, 0), new Vector3(blockScale, 0, 0), new Vector3(0, 0, blockScale), 
			this.size.x, this.size.z, 
			ref this.vertexList, ref normalList, ref uvList, ref this.colorList, ref triangleList);

		CreatePlane(origin, new Vector3(-1, 0, 0), new Vector3(0, blockScale, 0), new Vector3(0, 0, blockScale), 
			this.size.y, this.size.z, 
			ref this.vertexList, ref normalList, ref uvList, ref this.colorList, ref triangleList);
		CreatePlane(origin + new Vector3(this.size.x * blockScale, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 0, blockScale), new Vector3(0, blockScale, 0), 
			this.size.z, this.size.y, 
			ref this.vertexList, ref normalList, ref uvList, ref this.colorList, ref triangleList);

		CreatePlane(origin, new Vector3(0, 0, -1), new Vector3(blockScale, 0, 0), new Vector3(0, blockScale, 0), 
			this.size.x, this.size.y, 
			ref this.vertexList, ref normalList, ref uvList, ref this.colorList, ref triangleList);
		CreatePlane(origin + new Vector3(0, 0, this.size.z * blockScale), new Vector3(0, 0, 1), new Vector3(0, blockScale, 0), new Vector3(blockScale, 0, 0), 
			this.size.y, this.size.x, 
			ref this.vertexList, ref normalList, ref uvList, ref this.colorList, ref triangleList);


		// All six faces share one mesh whose per-vertex colours the waves later rewrite.
		this.mesh = new Mesh ();
		this.mesh.vertices = this.vertexList.ToArray ();
		this.mesh.normals = normalList.ToArray ();
		this.mesh.uv = uvList.ToArray ();
		this.mesh.colors = this.colorList.ToArray ();
		this.mesh.triangles = triangleList.ToArray ();

		// The filter and renderer are added here rather than expected on the object.
		MeshFilter mf = this.gameObject.AddComponent<MeshFilter> ();
		mf.mesh = this.mesh;

		MeshRenderer mr = this.gameObject.AddComponent<MeshRenderer> ();
		mr.material = this.material;
		mr.receiveShadows = false;
		mr.shadowCastingMode = ShadowCastingMode.Off;
	}

	void CreateCollider(){
		GameObject colliderObj = new GameObject ("WallCollider");
		colliderObj.transform.parent = this.transform;
		colliderObj.transform.localPosition = Vector3.zero;
		colliderObj.transform.localRotation = Quaternion.identity;
		colliderObj.transform.localScale = Vector3.one;

		WallCollider wc = colliderObj.AddComponent<WallCollider> ();
		wc.Init (this, this.size);
	}

	void CreatePlane(Vector3 origin, Vector3 normal, Vector3 v1, Vector3 v2, int num1, int num2, 
		ref List<Vector3> vertexList, ref List<Vector3> normalList, ref List<Vector2> uvList, ref List<Color> colorList, ref List<int> triList){
		// multi subdivides each cell; at 1 the grid has one quad per block.
		int multi = 1;
		v1 /= multi;
		v2 /= multi;
		num1 *= multi;
		num2 *= multi;

		// prevIndex offsets this face's indices past the vertices added by earlier faces.
		int prevIndex = vertexList.Count;

		for (int y = 0; y <= num2; y++) {
			for (int x = 0; x <= num1; x++) {
				Vector3 v = origin + v1 * x + v2 * y;
				// UVs run from 0 to 1 across each face, whatever its cell count.
				Vector2 uv = new Vector2 ((float)x / num1, (float)y / num2);

				vertexList.Add (v);
				normalList.Add (normal);
				colorList.Add (new Color (0, 0, 0, defaultAlpha));
				uvList.Add (uv);
			}
		}

		for (int y = 0; y < num2; y++) {
			for (int x = 0; x < num1; x++) {
				// Each row is num1+1 vertices wide. With num1 = 2 and prevIndex 0, the first cell
				// uses s0=0, s1=1, s2=3 and s3=4, split into triangles (0,3,1) and (1,3,4). A 6x6
				// face gives 49 vertices and 72 triangles.
				int s0 = prevIndex + y * (num1+1) + x;
				int s1 = s0 + 1;
				int s2 = s0 + (num1+1);
				int s3 = s2 + 1;

				triList.Add (s0);
				triList.Add (s2);
				triList.Add (s1);

				triList.Add (s1);
				triList.Add (s2);
				triList.Add (s3);
			}
		}
	}

	public void CreateClearEffect(float scale){
		// The position lands on the outer face along goalDir. For example, size (6,6,6), direction
		// (1,0,0) and goalPos (0,3,1) give (6,3,1) minus (0.5,0,0), which is (5.5,3,1): half a
		// cell past the last index, 5.
		Vector3 goalPosVec = (Int3.Scale(this.goalDir, this.size) + this.goalPos).ToVec3() - this.goalDir.ToVec3() / 2;

		if (this.clearEffectPrefab != null) {
			GameObject effectObj = GameObject.Instantiate (this.clearEffectPrefab);
			effectObj.transform.parent = this.transform.parent;
			effectObj.transform.localPosition = BlockHelper.blockPosToWorldPos (this.size, goalPosVec, GamePlayer.BlockScale);
			effectObj.transform.localRotation = Quaternion.identity;
			// The prefab's own scale is kept and multiplied by scale.
			effectObj.transform.localScale = effectObj.transform.localScale * scale;
		}
	}

	public void CreateGoal(){
		if (this.goalDir == Int3.Zero) {
			return;
		}

		float scale = GamePlayer.BlockScale * 0.8f;

		Vector3 posVec = (Int3.Scale(this.goalDir, this.size) + this.goalPos).ToVec3() - this.goalDir.ToVec3() / 2;
        Vector3 pos = BlockHelper.blockPosToWorldPos (this.size, posVec, GamePlayer.BlockScale);

		Vector3 v 	= Vector3.zero;
		Vector3 w	= Vector3.zero;

		// v and w span the face perpendicular to the exit for the three positive axis directions;
		// any other direction leaves both at zero.
		if (this.goalDir == new Int3(1, 0, 0)) {
			v = new Vector3 (0, scale, 0);
			w = new Vector3 (0, 0, scale);
		} 
		else if (this.goalDir == new Int3(0, 1, 0)) {
			v = new Vector3 (0, 0, scale);
			w = new Vector3 (scale, 0, 0);
		} 
		else if (this.goalDir == new Int3(0, 0, 1)) {
			v = new Vector3 (scale, 0, 0);
			w = new Vector3 (0, scale, 0);
		}

		int innerCount = 4;
		float rot = 45;

		List<Vector3> vertices = new List<Vector3> ();
		List<Vector2> uvs = new List<Vector2> ();
		List<int> tris = new List<int>();

		vertices.Add (Vector3.zero);
		uvs.Add (new Vector2 (0, 0));

		for (int i = 0; i < innerCount; i++) {
			// Four rim points at 45, 135, 225 and 315 degrees form a square with its corners on
			// the diagonals; each corner sits 0.707 * 0.8 ≈ 0.57 block scales from the centre
			// along both v and w.
			float angle = Mathf.Deg2Rad * (rot + 360 * (i / (float)innerCount));
			Vector3 wallPos = v * Mathf.Cos (angle) +  w * Mathf.Sin (angle);

			vertices.Add (wallPos);
			// The centre has UV v = 0 and the rim v = 1, which gives a centre-to-edge UV gradient.
			uvs.Add (new Vector2 (0, 1));
		}

		// Builds a fan from the centre: (0,1,2), (0,2,3), (0,3,4), then (0,4,1) closes the square.
		for (int i = 1; i < innerCount; i++) {
			tris.Add (0);
			tris.Add (i);
			tris.Add (i+1);
		}

		tris.Add (0);
		tris.Add (innerCount);
		tris.Add (1);

		Mesh mesh = new Mesh ();
		mesh.vertices = vertices.ToArray ();
		mesh.uv = uvs.ToArray ();
		mesh.triangles = tris.ToArray ();

		GameObject goalObj = new GameObject ("Goal");
		goalObj.transform.parent = this.transform.parent;
		goalObj.transform.localPosition = pos;
		goalObj.transform.localRotation = Quaternion.identity;
		goalObj.transform.localScale = Vector3.one / 0.6f;
		this.goalObj = goalObj;

		MeshFilter mf = goalObj.AddComponent<MeshFilter> ();
		mf.mesh = mesh;

		MeshRenderer mr = goalObj.AddComponent<MeshRenderer> ();
		mr.material = this.goalMaterial;

		mr.receiveShadows = false;
		mr.shadowCastingMode = ShadowCastingMode.Off;

		// Reading material gives this renderer its own instance, which the hide animation fades
		// without changing the shared asset.
		this.goalMat = mr.material;

		if (this.goalEffectPrefab != null) {
			GameObject goalEffectObj = GameObject.Instantiate(this.goalEffectPrefab, goalObj.transform);
			this.goalEffect = goalEffectObj.GetComponent<GoalEffect> ();
		}
	}
}

public class Wave {
	/// <summary>
	/// The wave front's speed, in mesh units per second.
	/// </summary>
	static readonly float vel = 1f;

	public List<float> distList;
	public float elapsedTime;
	public float power;
	public Color color;

	public Wave(List<float> distList, float power, Color color){
		this.distList = distList;
		this.elapsedTime = 0;
		this.power = power;
		this.color = color;
	}

	public void Update(float dt, ref List<Color> colorList, bool isFirst){
		// Only indices present in both lists are written.
		int cnt = Mathf.Min (this.distList.Count, colorList.Count);

		for (int i = 0; i < cnt; i++) {
			float dist = this.distList [i];
			float pos = vel * this.elapsedTime;
			float posDiff = Mathf.Abs(pos - dist);

			// Brightness peaks where the front, at vel * elapsedTime, meets the vertex distance,
			// and it decays quickly with time. With power 10 it is 1 at a vertex at distance 0
			// when t = 0, and 0.37 at a vertex 0.1 away when the front reaches it at t = 0.1.
			float falloff = Mathf.Exp(-posDiff * 3f - this.elapsedTime * 10f) * power / 10;

			if (isFirst) {
				Color c = this.color;
				c.a = falloff + Wall.defaultAlpha;
				colorList [i] = c;
			} else {
				float prevAlpha = colorList [i].a;
				// Alphas combine as 1-(1-a)(1-b), so 0.5 and 0.5 give 0.75; each colour channel is
				// averaged, weighted by the old and the new alpha.
				float newAlpha = 1 - (1 - falloff) * (1 - prevAlpha);
				newAlpha = Mathf.Clamp01 (newAlpha);
				float r = ((colorList [i].r * prevAlpha) + this.color.r * newAlpha) / (prevAlpha + newAlpha);
				float g = ((colorList [i].g * prevAlpha) + this.color.g * newAlpha) / (prevAlpha + newAlpha);
				float b = ((colorList [i].b * prevAlpha) + this.color.b * newAlpha) / (prevAlpha + newAlpha);

				colorList [i] = new Color (r, g, b, newAlpha);
			}
		}

		// Time advances after drawing, so the first frame renders at an elapsedTime of 0.
		this.elapsedTime += dt;
	}

	public bool isOver(){
		// A wave lasts just over two seconds of accumulated time.
		if (this.elapsedTime > 2f) {
			return true;
		}
		return false;
	}
}
