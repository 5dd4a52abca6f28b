// Stand-in for the XNA Framework 4.0 (Microsoft.Xna.Framework.Graphics effects): parameters are stored, no shader runs.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public class EffectParameter
    {
        public string Name { get; private set; }
        public object Value { get; private set; }
        internal EffectParameter(string name) { Name = name; }
        public void SetValue(float value) { Value = value; }
        public void SetValue(bool value) { Value = value; }
        public void SetValue(int value) { Value = value; }
        public void SetValue(Vector2 value) { Value = value; }
        public void SetValue(Vector3 value) { Value = value; }
        public void SetValue(Vector4 value) { Value = value; }
        public void SetValue(Matrix value) { Value = value; }
        public void SetValue(Texture value) { Value = value; }
        /// <summary>
        /// Gives 0 when the value is unset or is not a float. XNA returns the effect's default
        /// value and throws InvalidCastException for a parameter of another type.
        /// </summary>
        public float GetValueSingle() { return Value is float ? (float)Value : 0f; }
    }

    public class EffectParameterCollection : IEnumerable<EffectParameter>
    {
        private readonly Dictionary<string, EffectParameter> parameters = new Dictionary<string, EffectParameter>();
        // The placeholder effect files declare no parameters, so a parameter is made on first use.
        public EffectParameter this[string name]
        {
            get
            {
                EffectParameter p;
                // XNA returns null for a name the effect does not declare.
                if (!parameters.TryGetValue(name, out p)) parameters[name] = p = new EffectParameter(name);
                return p;
            }
        }
        public int Count { get { return parameters.Count; } }
        public IEnumerator<EffectParameter> GetEnumerator() { return parameters.Values.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class EffectPass
    {
        public string Name { get; private set; }
        internal EffectPass(string name) { Name = name; }
        /// <summary>
        /// Does nothing here. In XNA it sets the pass's shaders and render states on the device.
        /// </summary>
        public void Apply() { }
    }

    public class EffectPassCollection : IEnumerable<EffectPass>
    {
        private readonly List<EffectPass> passes = new List<EffectPass> { new EffectPass("P0") };
        public EffectPass this[int index] { get { return passes[index]; } }
        public EffectPass this[string name] { get { return passes.Find(p => p.Name == name); } }
        public int Count { get { return passes.Count; } }
        public IEnumerator<EffectPass> GetEnumerator() { return passes.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class EffectTechnique
    {
        public string Name { get; private set; }
        public EffectPassCollection Passes { get; } = new EffectPassCollection();
        internal EffectTechnique(string name) { Name = name; }
    }

    public class Effect : GraphicsResource
    {
        public EffectParameterCollection Parameters { get; } = new EffectParameterCollection();
        public EffectTechnique CurrentTechnique { get; set; } = new EffectTechnique("T0");
        internal Effect(GraphicsDevice graphicsDevice) { GraphicsDevice = graphicsDevice; }
    }

    public class BasicEffect : Effect
    {
        public BasicEffect(GraphicsDevice device) : base(device) { World = View = Projection = Matrix.Identity; }
        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public bool VertexColorEnabled { get; set; }
        public bool TextureEnabled { get; set; }
        public Texture2D Texture { get; set; }
    }
}
