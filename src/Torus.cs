/*
 * Resets the object after a collision: hitting a collider tagged Floor returns it to its start
 * position, and hitting anything else moves it to that collider's position. The tagged controller
 * body is moved to the same spot, and the main camera is shifted by the controller's displacement
 * so the view keeps its offset. A sound plays on each collision.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class Torus : MonoBehaviour
{
    private Rigidbody _controller;
    
    private List<Collider> _colliders;
    
    private Vector3 _startPos;

    public void Awake()
    {
        _controller = GameObject.FindGameObjectWithTag("Torus controller").GetComponent<Rigidbody>();
        _colliders = GetComponentsInChildren<Collider>().ToList();
        
        // Get current position as default start position
        _startPos = transform.position;
    }

    public void OnCollisionEnter(Collision collision)
    {
        GetComponent<AudioSource>().Play();
        var newPos = collision.collider.tag == "Floor" ? _startPos : collision.collider.transform.position;

        // Prevent collision errors
        GetComponent<Rigidbody>().isKinematic = true;
        _colliders.ForEach(c => c.isTrigger = true);
        
        // Move object to new position
        transform.position = newPos;
        
        GetComponent<Rigidbody>().isKinematic = false;
        _colliders.ForEach(c => c.isTrigger = false);
        
        // Move camera with offset
        var currentPos = _controller.transform.position;
        _controller.transform.position = newPos;
        // The offset is taken after the move, so it equals the controller's displacement; for
        // example, a move from (0,0,0) to (2,0,1) shifts the camera by (2,0,1).
        var offset = _controller.transform.position - currentPos;
        
        Camera.main.transform.Translate(offset, Space.World);
    }
}
