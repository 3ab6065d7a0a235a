#!/usr/bin/env python3
"""Stand-in for the download server's files, which can't be had here: cuts a program folder into the pieces that
the installer downloads, under <www>/MinecraftQuickLauncher/mc_mod_handler, for python3 -m http.server to serve.
  Locked.txt          "False"
  Latest.json         NormalDecomps, TooBigDecomps, ByteChunkCounts ({"N": chunk count})
  FileSplitTools.exe  copied from the given file
  Decompiled/decomp-N.zip                           the small files, one zip a folder
  Decompiled/AutoDecomp-TooBig/N.json               a big file (over CHUNK bytes): {"Path": ..., "Chunks": K}
  Decompiled/AutoDecomp-TooBig/N/chunk-K.bytechunk  its bytes, CHUNK at a time
  Decompiled/Log.json                               every file's path and size
usage: make_server.py <program folder> <FileSplitTools.exe> <www>"""
import json, os, shutil, sys, zipfile

CHUNK = 1024 * 1024
program, filesplittools, www = sys.argv[1:4]
base = os.path.join(www, "MinecraftQuickLauncher", "mc_mod_handler")
pieces = os.path.join(base, "Decompiled")
shutil.rmtree(www, ignore_errors=True)
os.makedirs(os.path.join(pieces, "AutoDecomp-TooBig"))
shutil.copy(filesplittools, os.path.join(base, "FileSplitTools.exe"))

normal, big, chunk_counts, log = 0, 0, {}, {}
for folder, _, names in sorted(os.walk(program)):
    small = []
    for name in sorted(names):
        path = os.path.join(folder, name)
        relative = os.path.relpath(path, program).replace(os.sep, "/")
        log[relative] = os.path.getsize(path)
        if log[relative] <= CHUNK:
            small.append((path, relative))
            continue
        big += 1
        os.makedirs(os.path.join(pieces, "AutoDecomp-TooBig", str(big)))
        with open(path, "rb") as source:
            count = 0
            while data := source.read(CHUNK):
                count += 1
                with open(os.path.join(pieces, "AutoDecomp-TooBig", str(big), f"chunk-{count}.bytechunk"), "wb") as chunk:
                    chunk.write(data)
        chunk_counts[str(big)] = count
        with open(os.path.join(pieces, "AutoDecomp-TooBig", f"{big}.json"), "w") as info:
            json.dump({"Path": relative, "Chunks": count}, info)
    if small:
        normal += 1
        with zipfile.ZipFile(os.path.join(pieces, f"decomp-{normal}.zip"), "w", zipfile.ZIP_DEFLATED) as decomp:
            for path, relative in small:
                decomp.write(path, relative)

with open(os.path.join(pieces, "Log.json"), "w") as out:
    json.dump(log, out)
with open(os.path.join(base, "Latest.json"), "w") as out:
    json.dump({"NormalDecomps": normal, "TooBigDecomps": big, "ByteChunkCounts": chunk_counts}, out)
with open(os.path.join(base, "Locked.txt"), "w") as out:
    out.write("False")
