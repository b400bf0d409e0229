#!/usr/bin/env python3
# The Xamarin.Android build's resource step: copies Resources/ with the lowercase file names aapt takes,
# runs aapt on them and Properties/AndroidManifest.xml, and turns the R.java it writes into the partial
# class TraceApp.Droid.Resource (file resources keep the case of their file: Resource.Layout.MapInfoWindow).
# Usage: aapt-resource.py <output folder>; needs Debian's aapt and android-framework-res.
import os, re, shutil, subprocess, sys

here = os.path.dirname(os.path.abspath(__file__))
out = os.path.abspath(sys.argv[1])
res = os.path.join(out, "res")
shutil.rmtree(res, ignore_errors=True)
names = {}
for folder, _, files in os.walk(os.path.join(here, "Resources")):
    for name in files:
        kind = os.path.basename(folder)
        os.makedirs(os.path.join(res, kind), exist_ok=True)
        shutil.copyfile(os.path.join(folder, name), os.path.join(res, kind, name.lower()))
        names[(kind.split("-")[0], os.path.splitext(name)[0].lower())] = os.path.splitext(name)[0]

subprocess.run(["aapt", "package", "-f", "-m", "-J", out, "-M", os.path.join(here, "Properties", "AndroidManifest.xml"),
                "-S", res, "-I", "/usr/share/android-framework-res/framework-res.apk"], check=True)

java = open(os.path.join(out, "com", "teltalin", "traceapp", "R.java")).read()
lines = ["// Made by aapt-resource.py from aapt's R.java.", "namespace TraceApp.Droid", "{",
         "    public partial class Resource", "    {"]
for kind, body in re.findall(r"public static final class (\w+) \{(.*?)\n    \}", java, re.S):
    ids = re.findall(r"public static final int (\w+)=(0x[0-9a-fA-F]+);", body)
    if kind == "styleable" or not ids:
        continue
    lines += ["        public partial class " + ("Attribute" if kind == "attr" else kind.capitalize()), "        {"]
    lines += ["            public const int %s = %s;" % (names.get((kind, n.lower()), n), v) for n, v in ids]
    lines.append("        }")
lines += ["    }", "}", ""]
with open(os.path.join(out, "Resource.aapt.cs"), "w") as f:
    f.write("\n".join(lines))
