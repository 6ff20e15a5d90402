// Stand-in for MonoGame's HLSL effect compiler (mgfxc), which needs Wine and so cannot run here.
// It packs an effect written in GLSL into MonoGame's MGFX binary (version 10, OpenGL profile 0),
// written through the pipeline's own CompiledEffectContent writer, so that Content.Load<Effect>
// reads it with MonoGame's EffectReader. Use: /importer:EffectImporter /processor:GlslEffectProcessor
//
// Source format: GLSL 1.10 (as MonoGame's OpenGL shaders) plus directive lines starting with '@':
//   @param <Name> float|float2|float3|float4|float4x4   a constant; in shader code use Name (mat4 for
//                                                       float4x4, multiplied as in HLSL: pos * World)
//   @sampler <glslName> <slot> <TextureParam> [wrap|clamp]  a sampler2D bound to texture slot <slot>;
//                                                       wrap/clamp also sets a linear sampler state
//   @attribute <glslName> <VertexElementUsage> <index>  a vertex input
//   @vertex <Name> / @pixel <Name>                      starts a shader; following lines are its code
//   @technique <Name>, @pass <Name> <vertexName|-> <pixelName>   ('-' keeps SpriteBatch's vertex shader)
// Vertex shaders write gl_Position in Direct3D conventions: the MonoGame "posFixup" is appended.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using Microsoft.Xna.Framework.Graphics;

namespace VellavexContentPipeline
{
    [ContentProcessor(DisplayName = "GLSL Effect - Vellavex (MGFX for OpenGL)")]
    public class GlslEffectProcessor : ContentProcessor<EffectContent, CompiledEffectContent>
    {
        #region Types
        private class Param
        {
            public string m_s_name;
            public int m_i_rows, m_i_columns;
            public EffectParameterClass m_EPC_class;
            public EffectParameterType m_EPT_type;
        }

        private class SamplerDecl
        {
            public string m_s_name;
            public int m_i_slot, m_i_param;
            public SamplerState m_SS_state;
        }

        private class ShaderDecl
        {
            public string m_s_name;
            public bool m_b_vertex;
            public StringBuilder m_SB_code = new StringBuilder();
        }

        private class PassDecl
        {
            public string m_s_name, m_s_vertex, m_s_pixel;
        }
        #endregion

        #region Fields
        private const int c_i_signature = 0x5846474D; // "MGFX"
        private readonly List<Param> m_LP_params = new List<Param>();
        private readonly List<SamplerDecl> m_LS_samplers = new List<SamplerDecl>();
        private readonly List<string[]> m_LA_attributes = new List<string[]>();
        private readonly List<ShaderDecl> m_LS_shaders = new List<ShaderDecl>();
        private readonly List<KeyValuePair<string, List<PassDecl>>> m_LT_techniques = new List<KeyValuePair<string, List<PassDecl>>>();
        #endregion

        #region Parsing
        /// <summary>
        /// Unlike MonoGame's effect processor, which compiles HLSL with mgfxc and reports shader
        /// errors at build time, this one only checks the '@' directives and copies the shader text
        /// unchanged, so a GLSL error shows up only when the game loads the effect and the driver
        /// compiles it.
        /// </summary>
        public override CompiledEffectContent Process(EffectContent p_input, ContentProcessorContext p_context)
        {
            m_LP_params.Clear(); m_LS_samplers.Clear(); m_LA_attributes.Clear(); m_LS_shaders.Clear(); m_LT_techniques.Clear();
            ShaderDecl t_current = null;
            int t_i_line = 0;
            foreach (string t_s_raw in p_input.EffectCode.Replace("\r", "").Split('\n'))
            {
                t_i_line++;
                string t_s_line = t_s_raw.Trim();
                if (!t_s_line.StartsWith("@"))
                {
                    if (t_current != null) t_current.m_SB_code.Append(t_s_raw).Append('\n');
                    continue;
                }
                string[] t_s_parts = t_s_line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    t_current = ParseDirective(t_s_parts);
                }
                catch (Exception t_e)
                {
                    throw new InvalidContentException("Line " + t_i_line + ": " + t_e.Message, p_input.Identity, t_e);
                }
            }
            return new CompiledEffectContent(Pack());
        }

        private ShaderDecl ParseDirective(string[] p_s_parts)
        {
            switch (p_s_parts[0])
            {
                case "@param":
                {
                    var t_P_param = new Param { m_s_name = p_s_parts[1], m_i_rows = 1, m_EPT_type = EffectParameterType.Single };
                    switch (p_s_parts[2])
                    {
                        case "float": t_P_param.m_i_columns = 1; t_P_param.m_EPC_class = EffectParameterClass.Scalar; break;
                        case "float4x4": t_P_param.m_i_rows = t_P_param.m_i_columns = 4; t_P_param.m_EPC_class = EffectParameterClass.Matrix; break;
                        default:
                            t_P_param.m_i_columns = int.Parse(p_s_parts[2].Substring(5));
                            t_P_param.m_EPC_class = EffectParameterClass.Vector;
                            break;
                    }
                    m_LP_params.Add(t_P_param);
                    return null;
                }
                case "@sampler":
                {
                    int t_i_param = m_LP_params.FindIndex(t_P => t_P.m_s_name == p_s_parts[3]);
                    if (t_i_param < 0)
                    {
                        m_LP_params.Add(new Param { m_s_name = p_s_parts[3], m_EPC_class = EffectParameterClass.Object, m_EPT_type = EffectParameterType.Texture2D });
                        t_i_param = m_LP_params.Count - 1;
                    }
                    SamplerState t_SS_state = null;
                    if (p_s_parts.Length > 4) t_SS_state = p_s_parts[4] == "wrap" ? SamplerState.LinearWrap : SamplerState.LinearClamp;
                    m_LS_samplers.Add(new SamplerDecl { m_s_name = p_s_parts[1], m_i_slot = int.Parse(p_s_parts[2]), m_i_param = t_i_param, m_SS_state = t_SS_state });
                    return null;
                }
                case "@attribute":
                    Enum.Parse(typeof(VertexElementUsage), p_s_parts[2]);
                    m_LA_attributes.Add(p_s_parts);
                    return null;
                case "@vertex":
                case "@pixel":
                {
                    var t_SD_shader = new ShaderDecl { m_s_name = p_s_parts[1], m_b_vertex = p_s_parts[0] == "@vertex" };
                    m_LS_shaders.Add(t_SD_shader);
                    return t_SD_shader;
                }
                case "@technique":
                    m_LT_techniques.Add(new KeyValuePair<string, List<PassDecl>>(p_s_parts[1], new List<PassDecl>()));
                    return null;
                case "@pass":
                    m_LT_techniques[m_LT_techniques.Count - 1].Value.Add(new PassDecl { m_s_name = p_s_parts[1], m_s_vertex = p_s_parts[2], m_s_pixel = p_s_parts[3] });
                    return null;
                default:
                    throw new InvalidOperationException("unknown directive " + p_s_parts[0]);
            }
        }
        #endregion

        #region Packing
        private static bool Uses(string p_s_code, string p_s_name)
        {
            return Regex.IsMatch(p_s_code, @"\b" + Regex.Escape(p_s_name) + @"\b");
        }

        private byte[] Pack()
        {
            var t_MS_body = new MemoryStream();
            var t_W_cbuffers = new BinaryWriter(new MemoryStream());
            var t_W_shaders = new BinaryWriter(new MemoryStream());
            int t_i_cbuffers = 0;
            foreach (ShaderDecl t_SD_shader in m_LS_shaders)
            {
                string t_s_code = t_SD_shader.m_SB_code.ToString();
                string t_s_uniforms = t_SD_shader.m_b_vertex ? "vs_uniforms_vec4" : "ps_uniforms_vec4";
                var t_SB_head = new StringBuilder("#ifdef GL_ES\nprecision " + (t_SD_shader.m_b_vertex ? "highp" : "mediump") + " float;\nprecision mediump int;\n#endif\n");
                var t_SB_defines = new StringBuilder();
                var t_Li_cbParams = new List<int>();
                int t_i_register = 0;
                for (int i = 0; i < m_LP_params.Count; i++)
                {
                    Param t_P = m_LP_params[i];
                    if (t_P.m_EPC_class == EffectParameterClass.Object || !Uses(t_s_code, t_P.m_s_name)) continue;
                    string t_s_reg = t_s_uniforms + "[" + t_i_register + "]";
                    if (t_P.m_EPC_class == EffectParameterClass.Matrix)
                        t_s_reg = "mat4(" + t_s_reg + ", " + t_s_uniforms + "[" + (t_i_register + 1) + "], " + t_s_uniforms + "[" + (t_i_register + 2) + "], " + t_s_uniforms + "[" + (t_i_register + 3) + "])";
                    else if (t_P.m_i_columns < 4)
                        t_s_reg += "." + "xyz".Substring(0, t_P.m_i_columns);
                    t_SB_defines.Append("#define " + t_P.m_s_name + " " + t_s_reg + "\n");
                    t_Li_cbParams.Add(i);
                    t_Li_cbParams.Add(t_i_register * 16);
                    t_i_register += t_P.m_i_rows;
                }
                if (t_i_register > 0)
                {
                    t_SB_head.Append("uniform vec4 " + t_s_uniforms + "[" + t_i_register + "];\n");
                    t_W_cbuffers.Write(t_s_uniforms);
                    t_W_cbuffers.Write((short)(t_i_register * 16));
                    t_W_cbuffers.Write(t_Li_cbParams.Count / 2);
                    for (int i = 0; i < t_Li_cbParams.Count; i += 2)
                    {
                        t_W_cbuffers.Write(t_Li_cbParams[i]);
                        t_W_cbuffers.Write((ushort)t_Li_cbParams[i + 1]);
                    }
                }
                t_SB_head.Append(t_SB_defines);
                var t_LS_used = m_LS_samplers.FindAll(t_S => Uses(t_s_code, t_S.m_s_name));
                foreach (SamplerDecl t_S in t_LS_used) t_SB_head.Append("uniform sampler2D " + t_S.m_s_name + ";\n");
                var t_LA_used = t_SD_shader.m_b_vertex ? m_LA_attributes.FindAll(t_A => Uses(t_s_code, t_A[1])) : new List<string[]>();
                foreach (string[] t_A in t_LA_used) t_SB_head.Append("attribute vec4 " + t_A[1] + ";\n");
                string t_s_glsl = t_SB_head + (t_SD_shader.m_b_vertex
                    ? "uniform vec4 posFixup;\n#define main mgfx_user_main\n" + t_s_code + "#undef main\nvoid main()\n{\n\tmgfx_user_main();\n" +
                      "\tgl_Position.y = gl_Position.y * posFixup.y;\n\tgl_Position.xy += posFixup.zw * gl_Position.ww;\n\tgl_Position.z = gl_Position.z * 2.0 - gl_Position.w;\n}\n"
                    : t_s_code);

                // Shader record: stage, GLSL text, samplers, constant buffers, attributes.
                byte[] t_by_glsl = Encoding.ASCII.GetBytes(t_s_glsl);
                t_W_shaders.Write(t_SD_shader.m_b_vertex);
                t_W_shaders.Write(t_by_glsl.Length);
                t_W_shaders.Write(t_by_glsl);
                t_W_shaders.Write((byte)t_LS_used.Count);
                foreach (SamplerDecl t_S in t_LS_used)
                {
                    t_W_shaders.Write((byte)0); // Sampler2D
                    t_W_shaders.Write((byte)t_S.m_i_slot);
                    t_W_shaders.Write((byte)t_S.m_i_slot);
                    t_W_shaders.Write(t_S.m_SS_state != null);
                    if (t_S.m_SS_state != null)
                    {
                        t_W_shaders.Write((byte)t_S.m_SS_state.AddressU);
                        t_W_shaders.Write((byte)t_S.m_SS_state.AddressV);
                        t_W_shaders.Write((byte)t_S.m_SS_state.AddressW);
                        t_W_shaders.Write(new byte[4]); // border colour
                        t_W_shaders.Write((byte)t_S.m_SS_state.Filter);
                        t_W_shaders.Write(t_S.m_SS_state.MaxAnisotropy);
                        t_W_shaders.Write(t_S.m_SS_state.MaxMipLevel);
                        t_W_shaders.Write(t_S.m_SS_state.MipMapLevelOfDetailBias);
                    }
                    t_W_shaders.Write(t_S.m_s_name);
                    t_W_shaders.Write((byte)t_S.m_i_param);
                }
                t_W_shaders.Write((byte)(t_i_register > 0 ? 1 : 0));
                if (t_i_register > 0) t_W_shaders.Write((byte)t_i_cbuffers++);
                t_W_shaders.Write((byte)t_LA_used.Count);
                for (int i = 0; i < t_LA_used.Count; i++)
                {
                    t_W_shaders.Write(t_LA_used[i][1]);
                    t_W_shaders.Write((byte)(VertexElementUsage)Enum.Parse(typeof(VertexElementUsage), t_LA_used[i][2]));
                    t_W_shaders.Write((byte)int.Parse(t_LA_used[i][3]));
                    t_W_shaders.Write((short)i);
                }
            }

            var t_W_body = new BinaryWriter(t_MS_body);
            t_W_body.Write(t_i_cbuffers);
            t_W_body.Write(((MemoryStream)t_W_cbuffers.BaseStream).ToArray());
            t_W_body.Write(m_LS_shaders.Count);
            t_W_body.Write(((MemoryStream)t_W_shaders.BaseStream).ToArray());

            // Parameters: class, type, name, semantic, annotations, rows, columns, elements, members, data.
            t_W_body.Write(m_LP_params.Count);
            foreach (Param t_P in m_LP_params)
            {
                t_W_body.Write((byte)t_P.m_EPC_class);
                t_W_body.Write((byte)t_P.m_EPT_type);
                t_W_body.Write(t_P.m_s_name);
                // Every parameter gets an empty semantic and no annotations, whereas MonoGame's
                // processor writes the semantic and annotations declared in the HLSL source.
                t_W_body.Write("");
                t_W_body.Write(0);
                t_W_body.Write((byte)t_P.m_i_rows);
                t_W_body.Write((byte)t_P.m_i_columns);
                t_W_body.Write(0);
                t_W_body.Write(0);
                // MonoGame's processor stores an HLSL initializer as the default value; here every
                // scalar and vector starts at zero and a float4x4 starts as the identity, since i
                // % 5 == 0 picks indices 0, 5, 10 and 15, the diagonal of a 4 by 4 matrix.
                if (t_P.m_EPT_type == EffectParameterType.Single)
                    for (int i = 0; i < t_P.m_i_rows * t_P.m_i_columns; i++)
                        t_W_body.Write(t_P.m_i_rows == 4 && i % 5 == 0 ? 1f : 0f); // matrices start as identity
            }

            // Techniques and passes (no render state blocks: the game sets its own states).
            t_W_body.Write(m_LT_techniques.Count);
            foreach (var t_KV_technique in m_LT_techniques)
            {
                t_W_body.Write(t_KV_technique.Key);
                t_W_body.Write(0);
                t_W_body.Write(t_KV_technique.Value.Count);
                foreach (PassDecl t_PD in t_KV_technique.Value)
                {
                    t_W_body.Write(t_PD.m_s_name);
                    t_W_body.Write(0);
                    t_W_body.Write(ShaderIndex(t_PD.m_s_vertex, true));
                    t_W_body.Write(ShaderIndex(t_PD.m_s_pixel, false));
                    t_W_body.Write(false);
                    t_W_body.Write(false);
                    t_W_body.Write(false);
                }
            }
            t_W_body.Write(c_i_signature);

            // Header: signature, version 10, profile 0 (OpenGL), effect key (FNV-1a of the body).
            byte[] t_by_body = t_MS_body.ToArray();
            uint t_ui_key = 2166136261;
            foreach (byte t_by in t_by_body) t_ui_key = (t_ui_key ^ t_by) * 16777619;
            var t_MS_out = new MemoryStream();
            var t_W_out = new BinaryWriter(t_MS_out);
            t_W_out.Write(c_i_signature);
            t_W_out.Write((byte)10);
            t_W_out.Write((byte)0);
            t_W_out.Write((int)t_ui_key);
            t_W_out.Write(t_by_body);
            return t_MS_out.ToArray();
        }

        private int ShaderIndex(string p_s_name, bool p_b_vertex)
        {
            if (p_s_name == "-") return -1;
            int t_i_index = m_LS_shaders.FindIndex(t_S => t_S.m_s_name == p_s_name && t_S.m_b_vertex == p_b_vertex);
            if (t_i_index < 0) throw new InvalidContentException("no " + (p_b_vertex ? "vertex" : "pixel") + " shader named " + p_s_name);
            return t_i_index;
        }
        #endregion
    }
}
