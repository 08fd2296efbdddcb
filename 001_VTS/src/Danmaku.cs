/*
 * Fires scripted bullet patterns. StartDanmaku, which acts only once, speeds up the animator,
 * triggers "clicked" and schedules each wave's method by name with its delay and interval. Each
 * wave method counts down its own remaining calls and spawns bullets from the template until the
 * count runs out. Bullets are spawned under this object, shifted, then moved to its parent.
 */
using System.Collections.Generic;
using UnityEngine;

public class Danmaku : MonoBehaviour
{
    public Animator AkariAnimator;

    public GameObject BulletTemplate;

    List<Bullet> allBullets = new();

    bool started;

    int bulletOffset = 4;

    /// <summary>
    /// Schedule entry for one wave. WaveAction must match a method name on this class, because
    /// InvokeRepeating looks the method up by string.
    /// </summary>
    class BulletWave
    {
        public string WaveAction;

        public float Delay;

        public float RepeatEverySeconds;

        public int InvokeTimes;

        public int AngleCounter;

        public BulletWave(string WaveAction, float Delay, float RepeatEverySeconds, int InvokeTimes)
        {
            this.WaveAction = WaveAction;
            this.Delay = Delay;
            this.RepeatEverySeconds = RepeatEverySeconds;
            this.InvokeTimes = InvokeTimes;
        }
    }
    /// <summary>
    /// Wave 2 fires every 0.064 s for 230 spawns, about 14.7 s; the others fire a few bursts. Each
    /// BulletWave_N method reads its entry by list position, so this order must match those
    /// indices.
    /// </summary>
    List<BulletWave> waves = new List<BulletWave>()
    {
        new BulletWave("BulletWave_1", 0, 0.4f, 5),
        new BulletWave("BulletWave_2", 0.4f, 0.064f, 230),
        new BulletWave("BulletWave_3", 0.6f, 0.8f, 5),
        new BulletWave("BulletWave_4", 2.8f, 1.2f, 3),
    };

    void Start()
    {
        BulletTemplate.SetActive(false);
    }

    void Update()
    {

    }

    public void StartDanmaku()
    {
        // The started flag turns later calls into no-ops, so the speed-up and the scheduling
        // happen only once.
        if (!started)
        {
            started = true;
            AkariAnimator.speed *= 1.6f;
            bool enableTouchExtensions = true;
            if (PlatformHelper.IsSmartphone && !enableTouchExtensions)
            {
                // do nothing
            }
            else
            {
                AkariAnimator.SetTrigger("clicked");
                waves.ForEach(wave => InvokeRepeating(wave.WaveAction, wave.Delay, wave.RepeatEverySeconds));
            }
        }
    }

    void BulletWave_1()
    {
        int index = 1;
        BulletWave wave = waves[index - 1];
        // The decrement comes before the check. Starting from 5, the bursts pass 4, 3, 2, 1 and 0,
        // and later calls return without spawning.
        wave.InvokeTimes--;
        if (wave.InvokeTimes < 0)
        {
            return;
        }
        // Angles 0 to 340 in steps of 20 give 18 bullets per burst.
        for (int a = 0; a < 360; a += 20)
        {
            GameObject bullet = Instantiate(BulletTemplate, transform);
            // The bullet is still a child here, so the offset is along this object's local x.
            // SetParent then keeps its world position.
            bullet.transform.Translate(new Vector3(-bulletOffset, 0, 0));
            var logScript = bullet.GetComponent<Bullet>();
            logScript.Initialize(BulletType.TypeA, a, 1f, 2, wave.InvokeTimes);
            allBullets.Add(logScript);
            bullet.transform.SetParent(transform.parent);
        }
    }

    void BulletWave_2()
    {
        int index = 2;
        BulletWave wave = waves[index - 1];
        wave.InvokeTimes--;
        if (wave.InvokeTimes < 0)
        {
            return;
        }
        // Each spawn advances the angle by 17, so consecutive bullets form a spiral; the counter
        // is never wrapped.
        wave.AngleCounter += 17;
        GameObject bullet = Instantiate(BulletTemplate, transform);
        bullet.transform.Translate(new Vector3(-bulletOffset, 0, 0));
        var logScript = bullet.GetComponent<Bullet>();
        logScript.Initialize(BulletType.TypeB, wave.AngleCounter, 1.35f, 1f, 0);
        allBullets.Add(logScript);
        bullet.transform.SetParent(transform.parent);
    }

    void BulletWave_3()
    {
        int index = 3;
        BulletWave wave = waves[index - 1];
        wave.InvokeTimes--;
        if (wave.InvokeTimes < 0)
        {
            return;
        }
        // Steps of 30 give 12 bullets per burst.
        for (int a = 0; a < 360; a += 30)
        {
            GameObject bullet = Instantiate(BulletTemplate, transform);
            bullet.transform.Translate(new Vector3(-bulletOffset, 0, 0));
            var logScript = bullet.GetComponent<Bullet>();
            logScript.Initialize(BulletType.TypeKSP, a, 1.7f, 2f, wave.InvokeTimes);
            allBullets.Add(logScript);
            bullet.transform.SetParent(transform.parent);
        }
    }

    void BulletWave_4()
    {
        int index = 4;
        BulletWave wave = waves[index - 1];
        wave.InvokeTimes--;
        if (wave.InvokeTimes < 0)
        {
            return;
        }
        for (int a = 0; a < 360; a += 20)
        {
            GameObject bullet = Instantiate(BulletTemplate, transform);
            bullet.transform.Translate(new Vector3(-bulletOffset, 0, 0));
            var logScript = bullet.GetComponent<Bullet>();
            logScript.Initialize(BulletType.TypeA, a, 1f, 2, wave.InvokeTimes);
            allBullets.Add(logScript);
            bullet.transform.SetParent(transform.parent);
        }
    }
}
