# 例のプログラム: 引数を args.txt（呼び出し元のフォルダからの相対パス）に書き、表示し、引数の数を終了コードにする。
import sys
args = sys.argv[1:]
with open("args.txt", "w") as f:
    f.write(" ".join(args) + "\n")
print("%d args: %s" % (len(args), " ".join(args)))
sys.exit(len(args))
