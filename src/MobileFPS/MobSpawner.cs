/*
 * Spawns mob prefabs at random objects tagged as spawn points and parents each one to the spawner.
 * Start collects the spawn points and, unless the method is Constant, runs SpawnMobs once. In Wave
 * mode it waits initialWaitTime, then spawns each wave's entries one by one with timeBetweenSpawns
 * between them, and waits through WaitForMobsDeath and a random pause before the next wave. In
 * Once mode it spawns every entry in a single frame. Only wave mobs are tracked in spawnedMobs,
 * which WaitForMobsDeath polls once a second until all are destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MobileFPS
{
    public class MobSpawner : MonoBehaviour
    {
        // Common
        [ Tooltip( "How should the mobs be spawned? in waves, once?" ) ]
        [ SerializeField ] private MonsterSpawnMethod spawnMethod;
        [ Tooltip( "The spawner will consider all the game objects with this tag, a spawn point." ) ]
        [ SerializeField ] private string spawnPointTag = "SpawnPoint";
        [ Tooltip( "Define all the mob waves in here." ) ]
        [ SerializeField ] private MobWave[] mobWaves;

        // Spawning By Waves
        [ Tooltip( "Time between start of the game and and the first wave." ) ]
        [ SerializeField ] [ Header ( "Spawning By Waves" ) ] private float initialWaitTime = 5;
        [ Tooltip( "How much time to wait between waves." ) ]
        [ SerializeField ] private Vector2 timeBetweenWaves = new Vector2 (10, 15);

        // Spawn Once
        [ Tooltip( "Define all the mobs that will spawn once in here." ) ]
        [ SerializeField ] [ Header ( "Spawning Once" ) ] private MobSpawnInfo[] spawnOnceMobs;

        private Transform thisTransform;
        private Transform[] spawnPoints;

        /// <summary>
        /// Shared by every poll, so no new wait is allocated each second.
        /// </summary>
        private WaitForSeconds yield_mobDeathCheckInterval = new WaitForSeconds ( 1 );
        /// <summary>
        /// Holds wave mobs only; destroyed entries are removed by WaitForMobsDeath.
        /// </summary>
        private List<GameObject> spawnedMobs = new List<GameObject>();

        private void Start ()
        {
            thisTransform = transform;
            // Collected once at Start, so spawn points tagged later are not used.
            spawnPoints = UnityEngine.GameObject.FindGameObjectsWithTag ( spawnPointTag ).Select ( element => element.transform ).ToArray ();

            // Constant starts no coroutine here.
            if( spawnMethod != MonsterSpawnMethod.Constant )
            {
                StartCoroutine ( SpawnMobs () );
            }
        }

        // Core
        private IEnumerator SpawnMobs ()
        {
            if( spawnMethod == MonsterSpawnMethod.Wave )
            {
                yield return new WaitForSeconds ( initialWaitTime );

                for( int i = 0; i < mobWaves.Length; i++ )
                {
                    for( int j = 0; j < mobWaves [ i ].mobList.Length; j++ )
                    {
                        for( int k = 0; k < mobWaves [ i ].mobList [ j ].count; k++ )
                        {
                            // Random.Range with int bounds excludes the upper one, so the index
                            // stays within spawnPoints.
                            GameObject mob = Instantiate ( mobWaves [ i ].mobList [ j ].prefab, spawnPoints [ Random.Range ( 0, spawnPoints.Length ) ].position, Quaternion.identity ) as GameObject;
                            spawnedMobs.Add ( mob );

                            // Passing true keeps the world position just set.
                            mob.transform.SetParent ( thisTransform, true );

                            // The wait follows every mob, including the last of a wave.
                            yield return new WaitForSeconds ( mobWaves [ i ].timeBetweenSpawns );

                        }
                    }

                    // The next wave starts only after every tracked mob is gone and the random
                    // pause has passed.
                    yield return StartCoroutine ( WaitForMobsDeath () );
                    yield return new WaitForSeconds ( Random.Range ( timeBetweenWaves.x, timeBetweenWaves.y ) );
                }
            }

            else if( spawnMethod == MonsterSpawnMethod.Once )
            {
                for( int i = 0; i < spawnOnceMobs.Length; i++ )
                {
                    for( int j = 0; j < spawnOnceMobs [ i ].count; j++ )
                    {
                        // Once mobs all appear in the same frame and are not added to spawnedMobs.
                        GameObject mob = Instantiate ( spawnOnceMobs [ i ].prefab, spawnPoints [ Random.Range ( 0, spawnPoints.Length ) ].position, Quaternion.identity ) as GameObject;

                        mob.transform.SetParent ( thisTransform, true );
                    }
                }
            }
        }

        /// <summary>
        /// Finishes when spawnedMobs is empty, checking once per second.
        /// </summary>
        private IEnumerator WaitForMobsDeath ()
        {
            // A wave that spawned no mobs has none to wait for.
            bool mobsAreDead = spawnedMobs.Count == 0;

            while( mobsAreDead == false )
            {
                yield return yield_mobDeathCheckInterval;

                for( int i = 0; i < spawnedMobs.Count; i++ )
                {
                    // A destroyed GameObject compares equal to null in Unity, so this finds mobs
                    // that have been removed from the scene.
                    if( spawnedMobs [ i ] == null )
                    {
                        spawnedMobs.RemoveAt ( i );
                        
                        if( spawnedMobs.Count == 0 )
                        {
                            mobsAreDead = true;
                            
                            break;
                        }
                    }
                }
            }
        }
    }

    [ System.Serializable ]
    public class MobWave
    {
        public MobSpawnInfo[] mobList;
        /// <summary>
        /// Seconds waited after each mob spawned in this wave.
        /// </summary>
        public float timeBetweenSpawns;
    }

    [ System.Serializable ]
    public class MobSpawnInfo
    {
        public GameObject prefab;
        /// <summary>
        /// Number of instances spawned; 0 or less spawns none.
        /// </summary>
        public int count;
    }
}
