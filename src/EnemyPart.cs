/*
 * Each part of a pooled enemy can fly in from a scattered start pose, take a small dent-like
 * offset from damage, and break off as a separate physics body. Awake builds an inactive "broken"
 * child holding a copy of the part's mesh, material, collider and a Rigidbody, then moves the
 * collider onto that copy. Initialize picks a random start pose and damage direction, Lerp
 * assembles the part toward its rest pose, Damage bends it, and Break hides the part and launches
 * the copy. Reset restores the rest pose and re-parks the copy. While the launched copy is active,
 * Update keeps the owning enemy from deactivating, then turns it off after its lifetime.
 */
using UnityEngine;

public class EnemyPart : MonoBehaviour
{
    GameObject go;

    Transform tr;

    Collider col;

    Enemy enemy;

    /// <summary>
    /// Rest pose in parent space, captured in Awake before Initialize moves the part.
    /// </summary>
    Vector3 basePos = Vector3.zero;

    Quaternion baseRot = Quaternion.identity;

    Vector3 startPos;

    Quaternion startRot;

    public float startRadius = 1;

    public float damageDisplacement = 1;

    public float damageRotationAmount = 1;

    /// <summary>
    /// Accumulated damage kept in the range 0 to 1; it sets how far the part is bent toward its
    /// damaged pose.
    /// </summary>
    float damage = 0;

    Vector3 damageDisplaceDir = Vector3.zero;

    Quaternion damageRot = Quaternion.identity;

    GameObject brokenBody;

    Transform brokenTr;

    public float mass = 1;

    bool broken = false;

    public float breakUpwardSpeed = 1;

    public float breakVelMin = 0;

    public float breakVelMax = 1;

    public float breakAngVel = 1;

    public float breakVelSpread = 1;

    float startTime = 0;

    public float lifeTime = 5;

    void Awake()
    {
        go = gameObject;

        tr = transform;

        enemy = tr.root.GetComponent<Enemy>();

        basePos = tr.localPosition;

        baseRot = tr.localRotation;

        // Sits at the part's exact local pose with unit scale, so when it is shown and unparented
        // it appears where the part was.
        brokenBody = new GameObject(tr.name + " broken");
        brokenBody.layer = LayerInfo.loosePartLayer;
        brokenTr = brokenBody.transform;
        brokenTr.parent = tr;
        brokenTr.localPosition = Vector3.zero;
        brokenTr.localRotation = Quaternion.identity;
        brokenTr.localScale = Vector3.one;
        MeshFilter brokenMeshFilter = brokenBody.AddComponent<MeshFilter>();
        brokenMeshFilter.sharedMesh = GetComponent<MeshFilter>().sharedMesh;
        MeshRenderer brokenRenderer = brokenBody.AddComponent<MeshRenderer>();
        brokenRenderer.sharedMaterial = GetComponent<MeshRenderer>().sharedMaterial;
        
        col = GetComponent<Collider>();
        // The part's own collider is destroyed and col points at the copy, so after Awake only the
        // broken body collides; other collider types get no copy and col stays on the part.
        if (col is MeshCollider)
        {
            MeshCollider brokenCol = brokenBody.AddComponent<MeshCollider>();
            brokenCol.sharedMesh = GetComponent<MeshCollider>().sharedMesh;
            brokenCol.convex = true;
            brokenCol.sharedMaterial = GetComponent<MeshCollider>().sharedMaterial;
            col = brokenCol;
            Destroy(GetComponent<MeshCollider>());
        }
        else if (col is SphereCollider)
        {
            SphereCollider brokenCol = brokenBody.AddComponent<SphereCollider>();
            brokenCol.radius = GetComponent<SphereCollider>().radius;
            brokenCol.sharedMaterial = GetComponent<SphereCollider>().sharedMaterial;
            col = brokenCol;
            Destroy(GetComponent<SphereCollider>());
        }

        brokenBody.AddComponent<Rigidbody>();
        // Stays hidden and attached until Break.
        brokenBody.SetActive(false);
    }

    public void Initialize(Enemy e)
    {
        enemy = e;
        float angle = Random.Range(0, Mathf.PI * 2);
        // Places the part on a horizontal circle of startRadius around its parent, lowered by the
        // enemy's spawnDepth; with radius 1 and angle 0 this is (0, -spawnDepth, 1).
        startPos = new Vector3(Mathf.Sin(angle), 0, Mathf.Cos(angle)) * startRadius + Vector3.down * e.spawnDepth;
        tr.localPosition = startPos;
        startRot = Random.rotationUniform;
        tr.localRotation = startRot;

        // Fixed random direction and axis for this life, so repeated hits keep bending the part
        // the same way.
        damageDisplaceDir = Random.rotationUniform * Vector3.forward * damageDisplacement;
        damageRot = Quaternion.AngleAxis(damageRotationAmount, Random.rotationUniform * Vector3.forward);
    }

    /// <summary>
    /// Moves from the scattered start pose at t = 0 to the rest pose at t = 1.
    /// </summary>
    public void Lerp(float t)
    {
        tr.localPosition = Vector3.Lerp(startPos, basePos, t);
        tr.localRotation = Quaternion.Lerp(startRot, baseRot, t);
    }

    public void Damage(float d)
    {
        // Clamped so the dent never passes the full damaged pose; adding 0.3 four times leaves
        // damage at 1, not 1.2.
        damage = Mathf.Clamp01(damage + d);
        UpdateDisplacement();
    }

    void UpdateDisplacement()
    {
        if (!broken)
        {
            tr.localPosition = Vector3.Lerp(basePos, basePos + damageDisplaceDir, damage);
            // Lerps toward damageRot applied on top of baseRot, so the dent tilts from the rest pose.
            tr.localRotation = Quaternion.Lerp(baseRot, baseRot * damageRot, damage);
        }
    }

    public void Break(Impact i)
    {
        if (!broken)
        {
            broken = true;
            GetComponent<MeshRenderer>().enabled = false;

            if (brokenBody != null)
            {
                brokenBody.SetActive(true);
                // Detached so it moves freely in world space; this requires the Reset below to put
                // it back.
                brokenTr.parent = null;
                brokenTr.localScale = Vector3.one;

                col.enabled = true;
                col.enabled = true;
                Rigidbody rb = brokenBody.GetComponent<Rigidbody>();
                rb.mass = mass;

                // Scales knockback plus a random upward boost by a random factor between
                // breakVelMin and breakVelMax, then adds up to breakVelSpread of random jitter on
                // each axis.
                rb.velocity = (i.knockbackDir * i.knockbackForce + Vector3.up * breakUpwardSpeed * Random.value) * Random.Range(breakVelMin, breakVelMax) + new Vector3(F.randomSignedNormalized, F.randomSignedNormalized, F.randomSignedNormalized) * breakVelSpread;
                rb.angularVelocity = new Vector3(F.randomSignedNormalized, F.randomSignedNormalized, F.randomSignedNormalized) * breakAngVel;
                rb.angularDrag = 0.05f;
            }
            // Start of the lifetime countdown checked in Update.
            startTime = Time.timeSinceLevelLoad;
        }
    }

    /// <summary>
    /// Undoes Break and Damage so a pooled enemy can reuse its parts.
    /// </summary>
    public void Reset()
    {
        broken = false;
        damage = 0;
        tr.localPosition = basePos;
        tr.localRotation = baseRot;
        GetComponent<MeshRenderer>().enabled = true;

        if (brokenBody != null)
        {
            // Clears leftover motion before the body is parked, so the next Break starts only from
            // its new velocity.
            brokenBody.GetComponent<Rigidbody>().velocity = Vector3.zero;
            brokenBody.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
            brokenTr.parent = tr;
            brokenTr.localPosition = Vector3.zero;
            brokenTr.localRotation = Quaternion.identity;
            brokenTr.localScale = Vector3.one;
            brokenBody.SetActive(false);
        }
    }

    void Update()
    {
        if (broken)
        {
            // With lifeTime 5, the broken body stops colliding after 5 seconds and is hidden after
            // 5.5.
            if (Time.timeSinceLevelLoad - startTime > lifeTime)
            {
                if (col.enabled)
                {
                    col.enabled = false;
                }

                if (Time.timeSinceLevelLoad - startTime > lifeTime * 1.1f)
                {
                    brokenBody.SetActive(false);
                }
            }

            if (brokenBody.activeInHierarchy)
            {
                // Keeps the owning enemy from deactivating while its debris is still shown.
                enemy.DelayDeactivation();
            }
        }
    }
}
