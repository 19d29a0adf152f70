using ZaldeLix.Identifiable;

using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Writes stencil reference and write-mask values through property blocks on every renderer under
/// the targets.
/// </summary>
public sealed class StencilModifierPingable : PingableStateBehaviour
{
    const string STENCIL_PROPERTY = "_Stencil";
    const string STENCIL_MASK_PROPERTY = "_StencilWriteMask";

    public int stencil;
    public int stencilMask;
    /// <summary>
    /// These are all the roots of the renderers we will modify.
    /// </summary>
    public List<Transform> targets;
    /// <summary>
    /// The collected renderers.
    /// </summary>
    [SerializeField]
    private List<Renderer> renderers = new List<Renderer>( 16 );
    /// <summary>
    /// List of all stencil modified renderers.
    /// </summary>
    public List<Renderer> Renderers
    {
        get
        {
            // Renderers are collected once, including inactive children; later changes to targets
            // are not picked up.
            if( targetsDirty )
            {
                renderers.Clear();
                for( int index = 0; index < targets.Count; index++ )
                {
                    if( targets[ index ] != null )
                    {
                        renderers.AddRange( targets[ index ].GetComponentsInChildren<Renderer>( true ) );
                    }
                }
                targetsDirty = false;
            }

            return renderers;
        }
    }

    private bool targetsDirty = true;

    private MaterialPropertyBlock materialBlock;

    private bool wasActive;

    /// <summary>
    /// This function changes the stencil of all the renderers.
    /// </summary>
    /// <param name="useStencil"> Value indicating if we are setting this stencil to on.</param>
    public void SetStencil( bool useStencil )
    {
        // Off writes 0 to both properties rather than restoring the material's own values.
        float value = useStencil ? stencil : 0;
        float maskValue = useStencil ? stencilMask : 0;
        // Create material block if we're missing one.
        if( materialBlock == null )
        {
            materialBlock = new MaterialPropertyBlock();
        }
        // Loop renderers
        for( int index = 0; index < Renderers.Count; ++index )
        {
            var renderer = Renderers[ index ];
            // Stencil
            renderer.GetPropertyBlock( materialBlock );
            materialBlock.SetFloat( STENCIL_PROPERTY, value );
            renderer.SetPropertyBlock( materialBlock );
            // Stencil mask
            renderer.GetPropertyBlock( materialBlock );
            materialBlock.SetFloat( STENCIL_MASK_PROPERTY, maskValue );
            renderer.SetPropertyBlock( materialBlock );
        }
        wasActive = useStencil;
    }

    public override void Ping( ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index )
    {
        switch( parameter.parameterType )
        {
            case PingParameterType.None:
            case PingParameterType.Bool:
                base.Ping( sender, parameter, animationDelay, index );
                break;
            default:
                LogWrongTypeError( parameter );
                break;
        }
    }

    /// <summary>
    /// This function is called when its a stencil on.
    /// </summary>
    public override void AppearPinged( ErrorLessStateBehaviour sender, PingParameter parameter )
    {
        switch( parameter.parameterType )
        {
            case PingParameterType.None:
                SetStencil( true );
                break;
            case PingParameterType.Bool:
                SetStencil( parameter.boolParameter );
                break;
            default:
                LogWrongTypeError( parameter );
                break;
        }
    }

    public override void SetState( ZaldeLix.State.IReader reader )
    {
        wasActive = reader.ReadBoolean();
        // Restore materialblock
        if( wasActive )
        {
            SetStencil( wasActive );
        }
    }

    public override void GetState( ZaldeLix.State.IWriter writer )
    {
        writer.Write( wasActive );
    }
}
