using UnityEngine;

public static class SMisc_Intersections
{
	public static int cc = 0;

	
	public static Vector3 Intersect_HexaRay(int2 hexagon, int2[] childrenContiguous, int nbChildren, Ray ray, bool debug = false)
	{
		Vector3 vecHex = GHexes.pos[hexagon.x, hexagon.y];
		for (int child = 0; child < nbChildren; child++)
		{
			//child + 1, cycling back to start of list, to have contiguous triangles
			int child_b = (child + 1) % nbChildren;
			int child_c = (child_b + 1) % nbChildren;
			Vector3 vec_hexChild = GHexes.pos[childrenContiguous[child].x, childrenContiguous[child].y];
			Vector3 vec_hexChild_b = GHexes.pos[childrenContiguous[child_b].x, childrenContiguous[child_b].y];
			Vector3 vec_hexChild_c = GHexes.pos[childrenContiguous[child_c].x, childrenContiguous[child_c].y];
			//Side triangle vertices : the two endpoints of the child hexagon side, and the hexagon center.
			Vector3 vecSide_HexaEnd = (vecHex + vec_hexChild + vec_hexChild_b) / 3;
			Vector3 vecSide_HexbEnd = (vecHex + vec_hexChild_b + vec_hexChild_c) / 3;

			Vector3 intersection = Intersect_TriangleRay(vecHex, vecSide_HexaEnd, vecSide_HexbEnd, ray, debug);
			if (intersection != Vector3.zero)
				return intersection;
		}
		return Vector3.zero;
	}

	
	public static Vector3 Intersect_SphereRay(Vector3 origin, Vector3 dir, float radius)
	{
		float tcaa = -Vector3.Dot(origin, dir);
		float dd = tcaa * tcaa - Vector3.Dot(origin, origin) + radius * radius;

		if (dd < 0)
			return Vector3.zero;

		dd = Mathf.Sqrt(dd);
		float ta = tcaa - dd;
		//Second intersection < 0.
		if (tcaa + dd < 0)
			return Vector3.zero;
		//First intersection is < 0.
		if (ta < 0)
			ta = 0;

		return origin + dir.normalized * ta;
	}


	public static Vector3 Intersect_SphereRay_orClosestFromRay(Vector3 origin, Vector3 dir, float radius)
	{
		//All origin, dir and radius must be in the same space (scale and rotation!)
		float tcaa = -Vector3.Dot(origin, dir);
		float dd = tcaa * tcaa - Vector3.Dot(origin, origin) + radius * radius;
		float ta;
		//If we do not intersect the sphere with the ray, compute closest from ray (and hence, from sphere).
		if (dd < 0)
		{
			float prctRayFromSphere = Vector3.Dot(-origin, dir) / Vector3.Dot(dir, dir);
			prctRayFromSphere = Mathf.Max(prctRayFromSphere, 0);
			return origin + prctRayFromSphere * dir;
		}
		//Implies tcaa*tcaa > Vector3.Dot(origin, origin) - radius * radius;
		dd = Mathf.Sqrt(dd);
		ta = tcaa - dd;
		//Second intersection < 0.
		if (tcaa + dd < 0)
			return Vector3.zero;
		//First intersection is < 0.
		if (ta < 0)
			ta = 0;

		return origin + dir.normalized * ta;
	}

	
	public static Vector3 Intersect_TriangleRay(Vector3 p1, Vector3 p2, Vector3 p3, Ray ray, bool debug = false)
	{
		//From p1 polar, the two vectors pointing towards the ends will be called a and b.
		Vector3 a = p2 - p1;
		Vector3 b = p3 - p1;
		//Magic vector, orthogonal to the two hex vectors, ray dir, also used to compute the surface area of the parallelogram.
		Vector3 magicVector = Vector3.Cross(ray.direction, b);
		//Scalar product between the projection of a onto the magic vector to get the surface area a of the parallelogram.
		float surfaceArea = Vector3.Dot(a, magicVector);

		//When surface parallelogram area is too small, raycast avoided to prevent calculation errors.
		if (surfaceArea > -Mathf.Epsilon && surfaceArea < Mathf.Epsilon) { return Vector3.zero; }
		
		float invSurfaceArea = 1/surfaceArea;
		Vector3 tVector = ray.origin - p1;
		//u is the percentage of distance reached from the base vector when reaching the point of intersection between the plane and the ray.
		//If u is < 0 or > 1, then we cannot intersect the parallelogram.
		float u = Vector3.Dot(tVector, magicVector) * invSurfaceArea;
		if(u < -0.001f || u > 1.001f) { return Vector3.zero; }

		Vector3 qVector = Vector3.Cross(tVector, a);
		//v is the percentage of distance from the second vector.
		float v = Vector3.Dot(ray.direction, qVector) * invSurfaceArea;
		//Same as u > 1, making v + u > 1 also impossible.
		//We need to check this, because if we do not intersect the parallelogram, we will intersect the extend of this parallelogram, which is the triangle afterwards.
		if(v < -0.001f || u + v > 1.001f) { return Vector3.zero; }

		float intersection_dist_cam = Vector3.Dot(b, qVector) * invSurfaceArea;
		//min dist of 0 = intersect plane behind cam.
		if(intersection_dist_cam > Mathf.Epsilon) { return ray.origin + ray.direction * intersection_dist_cam; }
		return Vector3.zero;
	}


}
