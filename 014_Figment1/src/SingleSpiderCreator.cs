/*
 * Keeps a single pooled Spider at this object's position. Start allocates and activates it, and a
 * state-change handler drops the reference once it despawns. Saving writes the spider's position
 * followed by its own state; loading frees any current spider and allocates a fresh one from that
 * data. In the editor, when not playing, the prefab's skinned meshes are drawn as gizmos at the
 * creator.
 */
using System;

using UnityEngine;

using ZaldeLix.Identifiable;
using ZaldeLix.State;

public sealed class SingleSpiderCreator : ErrorLessStateBehaviour {
  public Spider spiderPrefab;
  
  #region Non-Inspector Variables
  private Spider spider;
  private Action<Spider, Spider.SpiderState> spiderStateHandler;
  #endregion

  private void Awake()
  {
    // A single delegate instance is kept, so the handler added in Start and SetState is the same
    // one removed on despawn.
    this.spiderStateHandler = this.HandleSpiderStateChanged;
  }

  protected override void Start()
  {
    base.Start();

    this.spider = PoolManager.Allocate(this.spiderPrefab, this.GetComponent<Transform>().position);
    this.spider.OnStateChanged += this.spiderStateHandler;
    
    this.spider.Activate();
  }

  private void HandleSpiderStateChanged(Spider spider, Spider.SpiderState state)
  {
    if(state == Spider.SpiderState.Despawned)
    {
      spider.OnStateChanged -= this.spiderStateHandler;
      // The field is cleared only when it still refers to this spider.
      if(this.spider == spider)
      {
        this.spider = null;
      }
    }
  }

  public override void SetState(IReader reader)
  {
    if(this.spider != null)
    {
      PoolManager.Free(this.spider);
      this.spider = null;
    }
    
    Vector3 position = reader.ReadVector3();

    this.spider = PoolManager.Allocate(this.spiderPrefab, position);
    this.spider.OnStateChanged += this.spiderStateHandler;
    // The read order, position first and then the spider's own data, must mirror GetState. The
    // restored spider is not activated here.
    this.spider.SetState(reader);
  }

  public override void GetState(IWriter writer)
  {
    // SetState always reads a spider, so once it has despawned a fresh pooled one is written in
    // its place and freed again; it restores as an inert Frozen spider, as before.
    Spider spider = this.spider != null ? this.spider : PoolManager.Allocate(this.spiderPrefab, this.GetComponent<Transform>().position);
    writer.Write(spider.Position);
    spider.GetState(writer);
    if(spider != this.spider)
    {
      PoolManager.Free(spider);
    }
  }

  private void OnDrawGizmos()
  {
    if(!Application.isPlaying 
       && this.spiderPrefab != null)
    {
      Gizmos.color = Color.yellow;

      Vector3 origin = this.GetComponent<Transform>().position;
      Vector3 translation = this.spiderPrefab.GetComponent<Transform>().position;

      foreach(var renderer in this.spiderPrefab.GetComponentsInChildren<SkinnedMeshRenderer>(true))
      {
        Transform renderTransform = renderer.GetComponent<Transform>();
        
        if(renderer.sharedMesh != null)
        {
          // Each mesh is placed at the creator's position plus the prefab root's position minus
          // the renderer's own position, using the renderer's rotation.
          Gizmos.DrawMesh(renderer.sharedMesh,
                          origin + translation - renderTransform.position,
                          renderTransform.rotation);
        }
      }
    }
  }
}
