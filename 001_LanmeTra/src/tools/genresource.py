#!/usr/bin/env python3
"""Generates the app's Resource class (Resource.designer.cs) from Resources/, as Xamarin's build does.

Xamarin.Android runs aapt over Resources/ and turns the R.java it writes into a C# class
`Resource` with nested classes Layout, Id, Style, Drawable, Attribute ... holding `const int`
ids. This script does the same with Debian's aapt (packages `aapt` and `android-framework-res`):

  1. copies Resources/ to a work folder with lower-cased file names (aapt takes only
     [a-z0-9_.] file names, while the code's layout names are mixed case, e.g. PutWptStyle.xml),
  2. runs `aapt package -m -J GEN -M AndroidManifest.xml -S RES -I framework-res.apk`,
  3. reads GEN/<package>/R.java and writes the C# class, mapping the lower-cased names of
     file-based resources (layout, drawable, ...) back to the file names as written.
     Value names (ids, styles, attributes) keep their case; dots in style names become '_'.

Numeric ids the code writes as literals (PivotControl.cs: attribute ids 2130772000-2130772006)
are pinned in Resources/values/public.xml; aapt honours it, and this script checks that every
id public.xml names came out with its value.

Without aapt (or with --no-aapt) the ids are assigned here in aapt's way (0x7fTTEEEE, types
and entries in order of first appearance, public.xml pins kept), so a build still works on a
machine that lacks the Debian packages; the names are the same, the values may differ.

Usage:
  python3 tools/genresource.py --res Resources --manifest Properties/AndroidManifest.xml \
      --out obj/Resource.designer.cs [--namespace LanmeTra] [--work obj/aapt] \
      [--aapt /usr/bin/aapt] [--framework /usr/share/android-framework-res/framework-res.apk] \
      [--no-aapt] [--list]
"""

import argparse
import os
import re
import shutil
import subprocess
import sys
import xml.etree.ElementTree as ET

ANDROID_NS = '{http://schemas.android.com/apk/res/android}'

# aapt's R class names -> the nested class names Xamarin generates.
KIND_CLASS = {
    'anim': 'Animation', 'animator': 'Animator', 'array': 'Array', 'attr': 'Attribute',
    'bool': 'Boolean', 'color': 'Color', 'dimen': 'Dimension', 'drawable': 'Drawable',
    'font': 'Font', 'fraction': 'Fraction', 'id': 'Id', 'integer': 'Integer',
    'interpolator': 'Interpolator', 'layout': 'Layout', 'menu': 'Menu', 'mipmap': 'Mipmap',
    'plurals': 'Plurals', 'raw': 'Raw', 'string': 'String', 'style': 'Style',
    'transition': 'Transition', 'xml': 'Xml',
}

# values/*.xml element -> resource type
VALUE_TAGS = {
    'attr': 'attr', 'string': 'string', 'color': 'color', 'dimen': 'dimen', 'style': 'style',
    'bool': 'bool', 'integer': 'integer', 'array': 'array', 'string-array': 'array',
    'integer-array': 'array', 'plurals': 'plurals', 'fraction': 'fraction', 'drawable': 'drawable',
}


def fail(msg):
    sys.stderr.write('genresource: error: ' + msg + '\n')
    sys.exit(1)


def res_type_of_folder(folder):
    return folder.split('-', 1)[0]


def base_name(file_name):
    """Resource name of a file: the name without extension (and without .9 of nine-patches)."""
    if file_name.lower().endswith('.9.png'):
        return file_name[:-6]
    return os.path.splitext(file_name)[0]


def copy_lowercased(res_dir, work_res):
    """Copies res_dir to work_res with lower-cased file names; returns {type: {lower: original}}."""
    names = {}
    if os.path.isdir(work_res):
        shutil.rmtree(work_res)
    os.makedirs(work_res)
    for folder in sorted(os.listdir(res_dir)):
        src = os.path.join(res_dir, folder)
        if not os.path.isdir(src) or folder.startswith('.'):
            continue
        if folder != folder.lower():
            fail('resource folder names must be lower case: ' + folder)
        dst = os.path.join(work_res, folder)
        os.makedirs(dst)
        rtype = res_type_of_folder(folder)
        seen = {}
        for f in sorted(os.listdir(src)):
            path = os.path.join(src, f)
            if not os.path.isfile(path) or f.startswith('.'):
                continue
            low = f.lower()
            if low in seen:
                fail('%s/%s and %s/%s differ only in case' % (folder, f, folder, seen[low]))
            seen[low] = f
            if not re.match(r'^[a-z0-9_.]+$', low):
                fail('file name not usable as a resource name: %s/%s' % (folder, f))
            shutil.copy2(path, os.path.join(dst, low))
            if rtype != 'values':
                names.setdefault(rtype, {})[base_name(low)] = base_name(f)
    return names


def parse_r_java(path):
    """{kind: {name: value}} of the int fields of R.java (int[] styleables are skipped)."""
    result = {}
    kind = None
    with open(path, encoding='utf-8') as fh:
        for line in fh:
            m = re.match(r'\s*public static final class (\w+)\s*\{', line)
            if m:
                kind = m.group(1)
                result.setdefault(kind, {})
                continue
            m = re.match(r'\s*public static (?:final )?int (\w+)\s*=\s*(0x[0-9a-fA-F]+|\d+);', line)
            if m and kind:
                result[kind][m.group(1)] = int(m.group(2), 0)
    return result


def run_aapt(aapt, manifest, work_res, gen_dir, framework):
    if os.path.isdir(gen_dir):
        shutil.rmtree(gen_dir)
    os.makedirs(gen_dir)
    cmd = [aapt, 'package', '-f', '-m', '-J', gen_dir, '-M', manifest, '-S', work_res,
           '-I', framework, '--non-constant-id']
    proc = subprocess.run(cmd, stdout=subprocess.PIPE, stderr=subprocess.STDOUT, universal_newlines=True)
    if proc.returncode != 0:
        sys.stderr.write(proc.stdout)
        fail('aapt failed (%d): %s' % (proc.returncode, ' '.join(cmd)))
    rjava = [os.path.join(d, f) for d, _, fs in os.walk(gen_dir) for f in fs if f == 'R.java']
    if len(rjava) != 1:
        fail('aapt wrote %d R.java files in %s' % (len(rjava), gen_dir))
    return parse_r_java(rjava[0])


def read_public(work_res):
    """{(type, name): id} from values*/public.xml."""
    pins = {}
    for folder in os.listdir(work_res):
        p = os.path.join(work_res, folder, 'public.xml')
        if res_type_of_folder(folder) == 'values' and os.path.isfile(p):
            for el in ET.parse(p).getroot().iter('public'):
                if el.get('id'):
                    pins[(el.get('type'), el.get('name'))] = int(el.get('id'), 0)
    return pins


def assign_without_aapt(work_res):
    """Names and ids as aapt would give them, read straight from the files."""
    entries = {}  # type -> ordered names

    def add(rtype, name):
        lst = entries.setdefault(rtype, [])
        if name not in lst:
            lst.append(name)

    folders = sorted(os.listdir(work_res))
    for folder in folders:
        rtype = res_type_of_folder(folder)
        path = os.path.join(work_res, folder)
        for f in sorted(os.listdir(path)):
            fp = os.path.join(path, f)
            if rtype == 'values':
                if f == 'public.xml':
                    continue
                for el in ET.parse(fp).getroot():
                    t = VALUE_TAGS.get(el.tag)
                    if el.tag == 'item':
                        t = el.get('type')
                    if t and el.get('name'):
                        add(t, el.get('name').replace('.', '_') if t == 'style' else el.get('name'))
                    if el.tag == 'declare-styleable':
                        for a in el.iter('attr'):
                            if a.get('name') and ':' not in a.get('name'):
                                add('attr', a.get('name'))
            else:
                add(rtype, base_name(f))
                if f.endswith('.xml'):
                    for el in ET.parse(fp).getroot().iter():
                        for v in el.attrib.values():
                            m = re.match(r'^@\+id/(\w+)$', v)
                            if m:
                                add('id', m.group(1))
    pins = read_public(work_res)
    type_ids = {}
    for (t, _), v in pins.items():
        type_ids[t] = (v >> 16) & 0xff
    next_type = 1
    result = {}
    # aapt numbers attr first, then the types in the order it meets them, and the ids that
    # layouts declare (@+id/) last.
    order = ['attr'] + [t for t in entries if t not in ('attr', 'id')] + (['id'] if 'id' in entries else [])
    for t in order:
        if t not in type_ids:
            while next_type in type_ids.values():
                next_type += 1
            type_ids[t] = next_type
        taken = {v & 0xffff for (pt, _), v in pins.items() if pt == t}
        e = 0
        result[t] = {}
        for name in entries[t]:
            if (t, name) in pins:
                result[t][name] = pins[(t, name)]
                continue
            while e in taken:
                e += 1
            result[t][name] = 0x7f000000 | (type_ids[t] << 16) | e
            e += 1
    return result


def cs_name(name):
    return name.replace('.', '_')


def write_cs(path, namespace, r, file_names, source_note):
    lines = [
        '// <auto-generated>',
        '// The Android resource ids of the app, generated from Resources/ by tools/genresource.py',
        '// (' + source_note + '). Do not edit: the build writes it again when Resources/ changes.',
        '// </auto-generated>',
        '',
        '#pragma warning disable 1591',
        '',
        '// Where the Android stand-in finds the layout XML and the assets: folders copied next',
        '// to the app assembly by Resources.targets.',
        '[assembly: global::System.Reflection.AssemblyMetadata("AndroidResources", "Resources")]',
        '[assembly: global::System.Reflection.AssemblyMetadata("AndroidAssets", "Assets")]',
        '',
        'namespace ' + namespace,
        '{',
        '    [global::System.CodeDom.Compiler.GeneratedCode("genresource", "1.0")]',
        '    public partial class Resource',
        '    {',
    ]
    first = True
    for kind in sorted(r, key=lambda k: KIND_CLASS.get(k, k)):
        fields = r[kind]
        if not fields or kind == 'styleable':
            continue
        cls = KIND_CLASS.get(kind, kind[:1].upper() + kind[1:])
        if not first:
            lines.append('')
        first = False
        lines.append('        public partial class ' + cls)
        lines.append('        {')
        back = file_names.get(kind, {})
        for name in sorted(fields, key=lambda n: (back.get(n, n).lower(), back.get(n, n))):
            shown = cs_name(back.get(name, name))
            lines.append('            public const int %s = 0x%08x;' % (shown, fields[name]))
        lines.append('        }')
    lines += ['    }', '}', '']
    text = '\n'.join(lines)
    os.makedirs(os.path.dirname(os.path.abspath(path)), exist_ok=True)
    old = None
    if os.path.isfile(path):
        with open(path, encoding='utf-8') as fh:
            old = fh.read()
    if old != text:
        with open(path, 'w', encoding='utf-8') as fh:
            fh.write(text)
    else:
        os.utime(path, None)  # up to date for MSBuild's Inputs/Outputs check


def main():
    ap = argparse.ArgumentParser(description=__doc__.split('\n')[0])
    ap.add_argument('--res', required=True, help='the Resources folder')
    ap.add_argument('--manifest', required=True, help='Properties/AndroidManifest.xml')
    ap.add_argument('--out', required=True, help='the C# file to write')
    ap.add_argument('--namespace', default='LanmeTra')
    ap.add_argument('--work', help='intermediate folder (default: next to --out, "aapt")')
    ap.add_argument('--aapt', default=shutil.which('aapt') or '/usr/bin/aapt')
    ap.add_argument('--framework', default='/usr/share/android-framework-res/framework-res.apk')
    ap.add_argument('--no-aapt', action='store_true', help='assign the ids here, without aapt')
    ap.add_argument('--list', action='store_true', help='print the names written, per kind')
    a = ap.parse_args()

    if not os.path.isdir(a.res):
        fail('no resource folder ' + a.res)
    if not os.path.isfile(a.manifest):
        fail('no manifest ' + a.manifest)
    work = a.work or os.path.join(os.path.dirname(os.path.abspath(a.out)), 'aapt')
    work_res = os.path.join(work, 'res')
    file_names = copy_lowercased(a.res, work_res)

    use_aapt = not a.no_aapt and os.path.isfile(a.aapt) and os.path.isfile(a.framework)
    if use_aapt:
        r = run_aapt(a.aapt, os.path.abspath(a.manifest), work_res, os.path.join(work, 'gen'), a.framework)
        note = 'ids by aapt'
    else:
        if not a.no_aapt:
            sys.stderr.write('genresource: warning: %s or %s missing; ids assigned without aapt\n'
                             % (a.aapt, a.framework))
        r = assign_without_aapt(work_res)
        note = 'ids assigned without aapt'

    # The ids public.xml pins (literal numbers in the code) must have come out as pinned.
    for (t, name), v in read_public(work_res).items():
        got = r.get(t, {}).get(name.replace('.', '_') if t == 'style' else name)
        if got != v:
            fail('%s/%s is 0x%s, public.xml pins 0x%08x' % (t, name, 'none' if got is None else '%08x' % got, v))
    # Names that could not be mapped back to a file name keep aapt's lower case: report them.
    for kind, back in file_names.items():
        for name in r.get(kind, {}):
            if name not in back:
                sys.stderr.write('genresource: warning: %s/%s has no source file name\n' % (kind, name))

    write_cs(a.out, a.namespace, r, file_names, note)
    if a.list:
        for kind in sorted(r):
            back = file_names.get(kind, {})
            print('%s (%d): %s' % (KIND_CLASS.get(kind, kind), len(r[kind]),
                                   ' '.join(sorted(cs_name(back.get(n, n)) for n in r[kind]))))


if __name__ == '__main__':
    main()
