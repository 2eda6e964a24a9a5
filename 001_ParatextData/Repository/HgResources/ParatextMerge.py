"""Merge tool that `hg merge -t ParatextMerge` runs (in hg's own process) for each file changed on
both sides. It keeps my version of the file in the working folder and writes the parent's and
their versions beside it, as <file>.parent and <file>.theirs (which are not project files). After
hg returns, the caller merges each such file with the library's mergers, writes the result over
my version, deletes the two side files and commits."""
import shutil


def merge(ui, repo, hooktype, args, **kwargs):
    local, base, other = args[:3]
    shutil.copyfile(base, local + b'.parent')
    shutil.copyfile(other, local + b'.theirs')
    return False
