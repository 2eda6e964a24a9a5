"""Mercurial extension adding the command `changedChapter -c N FILE`: prints the id of each
revision (oldest first) in which chapter N of the USFM file FILE differs from its text in the
revision's first parent. FILE is relative to the repository's root (or absolute)."""
import os
import re

from mercurial import registrar, scmutil

cmdtable = {}
command = registrar.command(cmdtable)

chapterRE = re.compile(rb'\\c\s+(\d+)')


def chaptertext(data, chapter):
    """The text from the chapter's \\c marker up to the next \\c marker (empty when absent)."""
    matches = list(chapterRE.finditer(data))
    for i, match in enumerate(matches):
        if int(match.group(1)) == chapter:
            end = matches[i + 1].start() if i + 1 < len(matches) else len(data)
            return data[match.start():end]
    return b''


def filetext(ctx, path):
    return ctx[path].data() if path in ctx else b''


@command(b'changedChapter', [(b'c', b'chapter', 0, b'chapter number')], b'-c N FILE')
def changedchapter(ui, repo, file, **opts):
    chapter = int(opts.get('chapter'))
    path = scmutil.match(repo[None], [os.path.join(repo.root, file)]).files()[0]
    for rev in repo.revs(b'file(%s)', b'path:' + path):
        ctx = repo[rev]
        if chaptertext(filetext(ctx, path), chapter) != chaptertext(filetext(ctx.p1(), path), chapter):
            ui.write(ctx.hex() + b'\n')
