/*
 * Serializable holder for script source and the Unity objects the script may call. It compiles the
 * code on demand and keeps one environment built from those objects. The AST property recompiles
 * whenever the code string differs from the one last compiled, and Evaluate and GetEvaluationType
 * both run against that tree and environment.
 */
using ZaldeLix.PlayScript.Parsing;
using ZaldeLix.PlayScript.Tokenizing;
using System;
using UnityEngine;
using ZaldeLix.Utility.PlayScript;

namespace ZaldeLix.PlayScript.Process {

    [Serializable]
    public class PlayScriptProcess {
        [SerializeField] public string code;
        [SerializeField] public UnityEngine.Object[] invokables;

        string cachedCode;
        Environment environment;
        AST ast;

        public AST AST {
            get {
                if (ast == null || cachedCode != code) {
                    Compile();
                }
                return ast;
            }
        }

        public Environment Environment {
            get {
                // The environment is built on first use only, so objects added to invokables later
                // are not added to an existing environment; null entries are skipped.
                if (environment == null) {
                    environment = new Environment();
                    AddInvokables(environment);
                }
                return environment;
            }
        }

        void AddInvokables(Environment environment) {
            if (invokables != null) {
                foreach (var invokable in invokables) {
                    if (invokable != null) {
                        environment.AddInvokable(invokable);
                    }
                }
            }
        }

        /// <summary>
        /// Always recompiles, even when the cached tree is current, then type-checks, returning the
        /// first exception message or an empty string.
        /// </summary>
        public string GetError() {
            try {
                Compile();
                this.GetEvaluationType();
            } catch (Exception exception) {
                return exception.Message;
            }
            return string.Empty;
        }

        public bool IsInitialized { get; set; }

        public PlayScriptProcess() {
            code = null;
            cachedCode = null;
            environment = null;
            ast = null;
            invokables = null;
        }

        public PlayScriptValue Evaluate() {
            return AST.Evaluate(this.Environment);
        }

        public PlayScriptValueType GetEvaluationType() {
            return AST.GetType(this.Environment);
        }

        public void Compile()
        {
            // Tokens are produced lazily, so tokenizer errors also surface from this Parse call.
            // If it throws, the previous tree and cachedCode stay as they were.
            ast = AST.Parse(Tokenizer.GetTokens(code));
            ast.Reduce();
            cachedCode = code;
        }
    }
}
