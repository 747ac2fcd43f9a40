/*
 * While started, spawns a random prefab from Particles about once per ParticleInterval. It passes
 * the prefab to GameUtils.GenParticle with the sprite's width and height as the area and a
 * callback that destroys the instance. Nothing spawns until StartParticle.
 */
using UnityEngine;

public class ParticleBox : MonoBehaviour
{

    public GameObject[] Particles;

    public float ParticleInterval = 0.2f;
    private float _particleAt;

    private Vector2 _rect;

    private Transform _thisTransform;

    private bool _running = false;

    void Start()
    {
        _thisTransform = gameObject.transform;
        UISprite sprite = gameObject.GetComponent<UISprite>();
        // The area is read once, so later size changes of the sprite are not seen.
        _rect = new Vector2(sprite.width, sprite.height);
    }

	// Update is called once per frame
	void Update ()
	{
	    if (!_running)
	        return;
        
        // _particleAt starts at 0, so the first spawn comes on the first running frame.
        if(_particleAt + ParticleInterval < Time.time)
        {
            var index = Random.Range(0, Particles.Length);
            var particleInfo = Particles[index].GetComponent<ParticleInfo>();
            var instance = (GameObject)Instantiate(Particles[index]);

            //Callback
            var cb = new EventDelegate(this, "CallbackDestroy");
            // The callback carries this instance, so CallbackDestroy removes the right object.
            cb.parameters[0].value = instance;


            GameUtils.GenParticle(particleInfo.ParticleType, _thisTransform, instance, _rect, cb );

            _particleAt = Time.time;
        }
	}

    private void CallbackDestroy(GameObject go)
    {
        Destroy(go);
    }

    public void StartParticle()
    {
        _running = true;
    }

    public void StopParticle()
    {
        _running = false;
    }
}
