/*
 * Reports this snake segment by name to the parent SnakeSegments once a Solid-tagged object whose
 * name lacks "Blocked" touches it, checked each frame by a circle overlap and also by trigger stay
 * and exit callbacks. The shared dead flag keeps SegmentDestroyed to a single call.
 */
using UnityEngine;


public class SegmentTriggerer : MonoBehaviour
{
    bool dead;

    /// <summary>
    /// World-space radius of the per-frame overlap circle around the segment's position.
    /// </summary>
    float radius = 0.2f;

    void Start()
    {

    }

    void Update()
    {
        var closestSolid = GetSolidOnMe();

        if (closestSolid != null && !closestSolid.name.Contains("Blocked") && !dead)
        {
            dead = true;

            transform.GetComponentInParent<SnakeSegments>().SegmentDestroyed(transform.name);

        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (dead)
        {
            return;
        }

        if (other.tag == "Solid" && !other.name.Contains("Blocked") && !dead)
        {
            dead = true;
            
            transform.GetComponentInParent<SnakeSegments>().SegmentDestroyed(transform.name);

        }
    }

    void OnTriggerStay2D(Collider2D other)
    {
        if (dead)
        {
            return;
        }

        if (other.tag == "Solid" && !other.name.Contains("Blocked") && !dead)
        {
            dead = true;

            transform.GetComponentInParent<SnakeSegments>().SegmentDestroyed(transform.name);

        }
    }
    GameObject GetSolidOnMe()
    {
        Collider2D[] overlapping_colliders = Physics2D.OverlapCircleAll(transform.position, radius);
        Collider2D closest = null;

        foreach (var col in overlapping_colliders)
        {
            //Don't collide with yourself
            if (col.GetComponent<Collider2D>() == transform.GetComponent<Collider2D>())
            {
                continue;
            }

            if (col.gameObject.tag == "Solid")
            {
                if (closest == null)
                {
                    closest = col;
                }

                // Uses <=, so with equal distances the later collider wins; the first Solid found
                // is compared with itself and kept.
                if (Vector3.Distance(transform.position, col.transform.position) <= Vector3.Distance(transform.position, closest.transform.position))
                {
                    closest = col;
                }
            }
        }

        if (closest != null) { return closest.gameObject; } else { return null; }


    }
}
