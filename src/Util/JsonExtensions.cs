/*
 * Edits JSON trees in place by dotted path and returns the same object for chaining. SetValue only
 * replaces an existing property, while SetValueAtPath creates missing objects along the path.
 * DotMerge applies SetValueAtPath to each top-level property of a source whose names are dotted
 * paths.
 */
using Newtonsoft.Json.Linq;

namespace Com.Lego.Flipper.Windows.Util
{
    public static class JsonExtensions
    {
        /// <summary>
        /// Implements a simple validate-and-set for JSON. This method updates the given path
        /// with the given value, intended for simple property updates. Note that this method
        /// *will* throw undocumented exceptions if the document isn't properly formatted
        /// (meaning it will not add missing tokens in the tree).
        /// </summary>
        /// <param name="self">A valid JSON object</param>
        /// <param name="path">A simple path string, e.g. "documentVersion" or "assets.alpha2File"</param>
        /// <param name="value">The new value for the given path</param>
        /// <returns>The given document with the updated path</returns>
        public static JObject SetValue(this JObject self, string path, JToken value) 
        {
            (self.SelectToken(path).Parent as JProperty).Value = value;
            // This point is reached only when the path resolved. If SelectToken finds nothing, or
            // the token's parent is not a property (such as an array element), the assignment
            // above throws NullReferenceException. For "assets.alpha2File" on
            // {"assets":{"alpha2File":"x"}}, alpha2File now holds value.
            return self;
        }

        /// <summary>
        /// Implements a simple update for JSON. This method updates the given path
        /// with the given value, and adds missing tokens in the tree if they don't
        /// exist. Intended for new properties being added by e.g. simulator.
        /// </summary>
        public static JObject SetValueAtPath(this JObject self, string path, JToken value)
        {
            // The path "a.b.c" on an empty object builds {"a":{"b":{"c":value}}}, with the value
            // set only at the last segment.
            var paths = path.Split('.');
            void Recurse(JObject target, string[] d, int ix)
            {
                var leaf = d[ix];
                if (ix == d.Length - 1)
                {
                    target[leaf] = value;
                    return;
                }

                // Allocate missing node
                if (!(target[leaf] is JObject newTarget))
                {
                    newTarget = new JObject();
                    target[leaf] = newTarget;
                }
                Recurse(newTarget, d, ix + 1);
            }

            Recurse(self, paths, 0);
            return self;
        }

        /// <summary>
        /// Merge a JSON object with another JSON object. Each property name of the source is
        /// treated as a dotted path, and its value is set at that path in the given JSON
        /// document, creating missing nodes on the way.
        /// </summary>
        public static JObject DotMerge(this JObject self, JObject src)
        {
            foreach (var pair in src.Properties())
            {
                // DeepClone gives the target its own copy of each value, so src is left unchanged.
                // For src {"x.y":1}, the target gets {"x":{"y":1}}.
                self.SetValueAtPath(pair.Name, pair.Value.DeepClone());
            }
            return self;
        }
    }
}
