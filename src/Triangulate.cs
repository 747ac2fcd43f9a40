/*
 * Triangulates a simple polygon by ear clipping, using only x and y. Points returns vertex indices
 * in groups of three, one group per triangle, and may return a partial list for degenerate input.
 */
using UnityEngine;
using System.Collections.Generic;

public static class Triangulate
{
	public static int[] Points( List<Vector3> points)
	{
		List<int> result = new List<int>();
		int n = points.Count;
		if ( n < 3 )
		{
			return result.ToArray();
		}
		
		int[] V = new int[n];
		// Shoelace sign: positive means counterclockwise, so V is reversed otherwise to always
		// walk counterclockwise.
		if ( Area ( points ) > 0)
		{
			for ( int v = 0; v < n; v++ )
			{
				V[v] = v;
			}	
		}
		else
		{
			for ( int v = 0; v < n; v++ )
			{
				V[v] = ( n - 1 ) - v;
			}	
		}
		
		int nv = n;
		// Retry guard: if no ear is found in 2*nv tries, the partial result is returned instead of
		// looping forever.
		int count = 2 * nv;
		
		int m = 0;
		int v1 = nv - 1;
		while ( nv > 2 )
		{
			if ( ( count-- ) <= 0 )
			{
				return result.ToArray();
			}
			
			int v0 = v1;
			if ( nv <= v0 )
			{
				v0 = 0;
			}
			v1 = v0 + 1;
			if ( nv <= v1 )
			{
				v1 = 0;
			}
			int v2 = v1 + 1;
			if ( nv <= v2 )
			{
				v2 = 0;
			}
			// On an ear, the middle vertex is removed by shifting the rest of V down.
			if ( Snip( points, v0,v1,v2,nv,V ) )
			{
				int Vi = V[v0];
				int Vj = V[v1];
				int Vk = V[v2];
				
				result.Add ( Vi );
				result.Add ( Vj );
				result.Add ( Vk );
				
				m++;
				
				int l = v1;
				for ( int w = v1 + 1; w < nv; w++ )
				{
					V[l] = V[w];
					l++;
				}
				nv--;
				count = 2 * nv;
			}
		}
		// Reversing the list flips the order of the triangles and the winding within each.
		result.Reverse();
		return result.ToArray();
	}

	static float Area ( List<Vector3> points )
	{
		int n = points.Count;
		float A = 0.0f;
		int byp = ( n - 1 );
		for( int p = 0; p < n; byp = p++ )
		{
			Vector3 bp = points[byp];
			Vector3 cp = points[p];
			// Square (0,0),(1,0),(1,1),(0,1) sums to 2, giving an area of 1.
			A += bp.x * cp.y - cp.x * bp.y; 
		}
		return ( A * 0.5f );
	}

	static bool Snip( List<Vector3> points, int u, int v, int w, int n, int[] V )
	{
		int p;
		Vector3 vertex1 = points[V[u]];
		Vector3 vertex2 = points[V[v]];
		Vector3 vertex3 = points[V[w]];

		
		// A cross product at or below zero means a reflex or collinear corner, which cannot be an
		// ear.
		if ( float.Epsilon > ( ( ( vertex2.x - vertex1.x ) * ( vertex3.y - vertex1.y ) ) - ( ( vertex2.y - vertex1.y ) * ( vertex3.x - vertex1.x ) ) ) )
		{
			return false;
		}
		
		for ( p = 0; p < n; p++)
		{
			if ( p == u || p == v || p == w )
			{
				continue;
			}
			Vector3 vertexP = points[V[p]];
			if ( InsideTriangle ( vertex1,vertex2,vertex3, vertexP ) )
			{
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// The Vector2 parameters drop z; points on an edge count as inside.
	/// </summary>
	static bool InsideTriangle ( Vector2 A, Vector2 B, Vector2 C, Vector2 P )
	{
		float cBminusCx = ( ( C.x - B.x ) ); 
		float cBminusCy = ( ( C.y - B.y ) );
		float cAminusCx = ( ( A.x - C.x ) );
		float cAminusCy = ( ( A.y - C.y ) );
		float aBminusAx = ( ( B.x - A.x ) );
		float aBminusAy = ( ( B.y - A.y ) );
		float pAminusAx = ( ( P.x - A.x ) );
		float pAminusAy = ( ( P.y - A.y ) );
		float pBminusBx = ( ( P.x - B.x ) );
		float pBminusBy = ( ( P.y - B.y ) );
		float pCminusCx = ( ( P.x - C.x ) );
		float pCminusCy = ( ( P.y - C.y ) );

		float aCROSSbp;
		float aCROSSap;
		float bCROSSap;
		       
		aCROSSbp = cBminusCx * pBminusBy - cBminusCy * pBminusBx;
		aCROSSap = aBminusAx * pAminusAy - aBminusAy * pAminusAx;
		bCROSSap = cAminusCx * pCminusCy - cAminusCy * pCminusCx;
		
		return ( aCROSSbp >= 0.0f ) && ( bCROSSap >= 0.0f ) && ( aCROSSap >= 0.0f );
	}
}
